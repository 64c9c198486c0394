/*
 * Loads a genotype labeling setup into its fields and controls, and lets the user change the two
 * allele symbols, their probe types and scatter plot axes, and six call colours. The result is
 * written back into the caller's setup only when OK passes IsDataValid. The constructor runs
 * InitializeComponent, then Initialize, which copies the setup into fields and callColors and
 * pushes them into the controls through SetupAlleleSettings and then SetupColorSettings. Paired
 * selection handlers keep the two axis boxes, and two-item probe type boxes, on opposite choices,
 * and bIsInitialing silences them while the controls are being filled. File menu commands reload
 * the controls from a default or a .glb file through Initialize, or save a validated copy built by
 * UpdateData, and colorIndex carries the clicked colour button over to the palette's ItemClick
 * handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;

using Pelmemex.VelnoRia.DataModel;

namespace Pelmemex.VelnoRia
{
	/// <summary>
	/// Edits a GenoTypeLabelingSetup's symbols, probe types, axes and call colours in the controls
	/// and callColors. The setup passed in is written only on OK.
	/// </summary>
	public class AlleleSettingsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Control fields from here on are created, placed and wired to their handlers in
		/// InitializeComponent.
		/// </summary>
		private System.Windows.Forms.GroupBox alleleSettingsGroupBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox allele2AxisComboBox;
		private System.Windows.Forms.ComboBox allele1AxisComboBox;
		private System.Windows.Forms.ComboBox allele2ProbeTypeComboBox;
		private System.Windows.Forms.ComboBox allele1ProbeTypeComboBox;
		private System.Windows.Forms.TextBox allele2TextBox;
		private System.Windows.Forms.TextBox allele1TextBox;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label allele12Label;
		private System.Windows.Forms.Label allele11Label;
		private System.Windows.Forms.Label allele22Label;
		
		private Label label11;
		private Label label10;
		private Label label9;

		private ColorPickerButton ntcColorPickerButton;
		private ColorPickerButton noCallColorPickerButton;
		private ColorPickerButton invalidColorPickerButton;
		private ColorPickerButton allele11ColorPickerButton;
		private ColorPickerButton allele12ColorPickerButton;
		private ColorPickerButton allele22ColorPickerButton;

		/// <summary>
		/// True only while SetupAlleleSettings runs; all four pairing handlers return at once while
		/// it is set.
		/// </summary>
		private bool bIsInitialing;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ErrorProvider errorProvider1;

		/// <summary>
		/// The caller's setup. The constructor reads it through Initialize, and UpdateData writes
		/// it only from okButton_Click. UpdateData also compares against it by reference to tell it
		/// apart from the fresh copies used for saving.
		/// </summary>
		private GenoTypeLabelingSetup			genoTypeLabelingSetup;
		/// <summary>
		/// Copied from the setup by Initialize and pushed into the text boxes by
		/// SetupAlleleSettings. UpdateData reads the text boxes, not these fields.
		/// </summary>
		private char							allele1Symbol;
		private char							allele2Symbol;
		private String							allele1ProbeType							=	String.Empty;
		private String							allele2ProbeType							=	String.Empty;
		/// <summary>
		/// Used directly as the SelectedIndex of a two-item axis box, so the value must be 0 or 1;
		/// UpdateData casts the index back to AlleleAxis.
		/// </summary>
		private AlleleAxis						allele1Axis;
		private AlleleAxis						allele2Axis									=	AlleleAxis.Y;

		/// <summary>
		/// A single palette shared by all six colour buttons. The constructor wires its ItemClick
		/// before calling its Initialize.
		/// </summary>
		private ColorPaletteDialog				colorPaletteDialog							=	new ColorPaletteDialog();
		/// <summary>
		/// Indexed by (int) SNPCallDefinition. Holds the colours being edited until OK.
		/// </summary>
		private Color[]							callColors									=	new Color[ (int) SNPCallDefinition.MAX ];
		/// <summary>
		/// Index of the colour button whose palette was opened last, or -1 before any is clicked.
		/// </summary>
		private int								colorIndex									=	-1;
		/// <summary>
		/// Filled by SetupColorSettings. It maps a SNPCallDefinition index to its button, and
		/// colorButton_Click searches it to find which call a click belongs to.
		/// </summary>
		private ColorPickerButton[]				colorPickerButtonsMap;
		/// <summary>
		/// Read-only text boxes shown in place of the probe type combo boxes when the probe type
		/// order is fixed. Their designer MaxLength of 1 does not limit text set from code.
		/// </summary>
		private System.Windows.Forms.TextBox allele2ProbeTypeLabel;
		private System.Windows.Forms.TextBox allele1ProbeTypeLabel;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem restoreDefaultToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsDefaultToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private GroupBox groupBoxName;
		private TextBox textBoxName;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		/// <summary>
		/// Holds the full path given to SetDataCollectionMode until an OK, after which it holds the
		/// trimmed name; SetupName returns it.
		/// </summary>
		private string path;
		/// <summary>
		/// Set only by SetDataCollectionMode. It switches on the name checks at the top of
		/// IsDataValid.
		/// </summary>
		private bool verifyName;

		/// <summary>
		/// Supplies the probe type choices. Its entries are cast to string, and the pairing
		/// handlers index it at 0 and 1 to match the combo items, which were added in the same
		/// order.
		/// </summary>
		private ArrayList probeTypeList;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Chooses between the read-only text boxes and the combo boxes in setup, validation,
		/// UpdateData, Restore Default and Open.
		/// </summary>
		private bool 						m_bProbeTypeOrderFixed ;
		/// <summary>
		/// Static, so the last folder used by Open or Save as is shared by every instance of this
		/// dialog for the life of the process.
		/// </summary>
		private static String szLabelFileLocation = null;

		/// <summary>
		/// Null unless SetDataCollectionMode was called; see UpdateData for how it changes on OK.
		/// </summary>
		public string SetupName
		{
			get
			{
				return path;
			}
		}

		/// <summary>
		/// probeTypeList supplies the probe type choices. With bProbeTypeOrderFixed, its first two
		/// entries are shown as fixed text instead of combo boxes. InitializeComponent must run
		/// before Initialize, which writes into the controls.
		/// </summary>
		public AlleleSettingsDialog(GenoTypeLabelingSetup genoTypeLabelingSetup, ArrayList	probeTypeList, bool bProbeTypeOrderFixed )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.genoTypeLabelingSetup						=	genoTypeLabelingSetup;
			this.probeTypeList								=	probeTypeList;
			this.m_bProbeTypeOrderFixed						=	bProbeTypeOrderFixed;

			// Must come after the two assignments above, because SetupAlleleSettings reads
			// probeTypeList and m_bProbeTypeOrderFixed.
			Initialize( this.genoTypeLabelingSetup );
			colorPaletteDialog.ItemClick					+=	new ColorPaletteItemClickEventHandler( colorPaletteDialog_ItemClick );
			colorPaletteDialog.Initialize();
		}

		/// <summary>
		/// Hides Open and Save as Default, shows the name box, and turns on the name checks in
		/// IsDataValid. path is the setup's current file.
		/// </summary>
		public void SetDataCollectionMode(string path)
		{
			this.openToolStripMenuItem.Visible						=	false;
			this.saveAsDefaultToolStripMenuItem.Visible				=	false;
			this.groupBoxName.Visible								=	true;
			// The name passes IsDataValid unchanged only when this path equals
			// DefaultGenoTypeLabelDirectory combined with the name plus ".glb", ignoring case. Any
			// other path is treated as a renamed setup and checked against existing files.
			this.path												=	path;
			// Example: a path ending in "Mine.glb" shows "Mine" in the name box.
			this.textBoxName.Text									=	System.IO.Path.GetFileNameWithoutExtension(path);
			this.verifyName											=	true;
		}

		/// <summary>
		/// Handles Click for all six colour buttons. It records which call the button belongs to
		/// and opens the palette under that button.
		/// </summary>
		private void colorButton_Click(object sender, System.EventArgs e)
		{
			ColorPickerButton callingButton					=	(ColorPickerButton)sender;
			colorIndex										=	GetCallingButtonIndexFromColorPickerButtonMap( callingButton );
			// A sender not found in colorPickerButtonsMap leaves colorIndex at -1, and no palette
			// is opened.
			if( colorIndex == -1 )
			{
				return;
			}			

			// Button coordinates are relative to groupBox1, so its Left and Top are added before
			// converting to screen coordinates. The y value targets the button's bottom edge.
			Point pos										=	new Point( callingButton.Left + groupBox1.Left, callingButton.Top + callingButton.Height + groupBox1.Top );
			pos												=	this.PointToScreen( pos );
			colorPaletteDialog.Show( pos.X, pos.Y );
		}
		
		/// <summary>
		/// Uses the colorIndex set by the last colorButton_Click. The palette is shown only after
		/// that index was found.
		/// </summary>
		private void colorPaletteDialog_ItemClick( object sender, ColorPaletteItemClickEventArgs e )
		{
			// The button has to be updated as well as callColors, because UpdateData reads each
			// button's SelectedColor, not callColors.
			callColors[ colorIndex ]						=	e.SelectedColor;
			colorPickerButtonsMap[ colorIndex ].SelectedColor	=	callColors[ colorIndex ];
			colorPickerButtonsMap[ colorIndex ].Refresh();
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// The designer gives okButton DialogResult OK, so a click would close the form.
			// Setting None keeps it open on invalid input.
			if( IsDataValid() is false )
			{
				this.DialogResult					=	DialogResult.None;
				return;
			}

			this.DialogResult						=	DialogResult.OK ;
			// The caller's setup is changed only here. Cancel, Open and Restore leave it as passed
			// in, and the save commands work on fresh copies.
			UpdateData( this.genoTypeLabelingSetup );
			Close();
		}

		/// <summary>
		/// Nothing from the controls or callColors is copied, so the caller's setup keeps its
		/// values.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult						=	DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first failure, each showing its own message
		/// box. Only the name checks depend on verifyName.
		/// </summary>
		private bool IsDataValid()
		{
			if (verifyName)
			{
				// Trimmed first, so a name made only of spaces counts as empty.
				string name = this.textBoxName.Text.Trim();
				if (String.IsNullOrEmpty(name))
				{
					MessageBox.Show("Name is empty", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return(false);
				}

				string str;
				try
				{
					// Path.Combine throws on characters not allowed in a path, and that is
					// reported as an invalid name.
					str = System.IO.Path.Combine(Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultGenoTypeLabelDirectory, name + ".glb");
				}
				catch
				{
					MessageBox.Show("Name contains invalid characters", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return (false);
				}
				
				// Compared with path ignoring case, so keeping the setup's own name skips the
				// existence check. Only a changed name must not match an existing .glb file.
				if (String.Compare(str, path, true) != 0)
				{
					//Name has been changed. Do extra check
					try
					{
						// FileInfo can throw for some malformed paths, and that is reported as an
						// invalid name in the same way as the Path.Combine failure above.
						System.IO.FileInfo fileInfo = new System.IO.FileInfo(str);
						if (fileInfo.Exists)
						{
							MessageBox.Show("Another genotype labeling setup has the same name- Choose a different name", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return (false);
						}	
					}
					catch
					{
						MessageBox.Show("Name contains invalid characters", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return (false);
					}
				}				
			}

			// The error texts are those left by ValidateTextBoxCharacter on the last TextChanged
			// of each box.
			if( errorProvider1.GetError( allele1TextBox ).Length != 0 || errorProvider1.GetError( allele2TextBox ).Length != 0 )
			{
				MessageBox.Show("Allele symbol has illegal character.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return( false );
			}

			// Text[0] is reached only after the check above has passed, and an empty box never
			// passes it: ValidateTextBoxCharacter sets an error whenever the text holds no digit
			// or A–Z, and empty text holds none.
			if( allele1TextBox.Text[0] == allele2TextBox.Text[0] )
			{
				MessageBox.Show("Same allele symbol is used.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return( false );
			}

			// With exactly two probe types in each box, the selection handlers keep the boxes on
			// opposite items. A duplicate can only arise with other counts.
			if(		m_bProbeTypeOrderFixed		== false
				&&	(	allele1ProbeTypeComboBox.Items.Count != 2 || allele2ProbeTypeComboBox.Items.Count != 2 )
				&&	allele1ProbeTypeComboBox.SelectedIndex == allele2ProbeTypeComboBox.SelectedIndex )
			{
				MessageBox.Show("Same probeType is used.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return( false );
			}

			// An index of -1 comes from a stored probe type missing from probeTypeList. It also
			// comes from a selection handler clearing the other box after both picked the same
			// item.
			if(		m_bProbeTypeOrderFixed		== false
				&&	( allele1ProbeTypeComboBox.SelectedIndex == -1 || allele2ProbeTypeComboBox.SelectedIndex == -1 ) )
			{
				MessageBox.Show("One of the probeTypes has not been assigned.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return( false );
			}

			return( true );
		}

		/// <summary>
		/// The call labels refresh only for a valid symbol, so an invalid or empty box leaves the
		/// previous labels in place.
		/// </summary>
		private void allele1TextBox_TextChanged(object sender, System.EventArgs e)
		{
			if( ValidateTextBoxCharacter( (TextBox) sender) )
			{
				UpdateCallSymbol();
			}
		}

		private void allele2TextBox_TextChanged(object sender, System.EventArgs e)
		{
			if( ValidateTextBoxCharacter( (TextBox) sender) )
			{
				UpdateCallSymbol();
			}
		}

		private void allele1AxisComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( bIsInitialing == true )
			{
				return;
			}

			int selIndex									=	allele1AxisComboBox.SelectedIndex;
			// The other box's handler is detached while its index is set, so that handler does not
			// run and write back into this box. It is reattached afterwards on every path.
			allele2AxisComboBox.SelectedIndexChanged		-=	new EventHandler( allele2AxisComboBox_SelectedIndexChanged );
			// An index that is neither X nor Y, such as -1, leaves the other box unchanged.
			if( selIndex == (int) AlleleAxis.X )
			{
				allele2AxisComboBox.SelectedIndex			=	(int) AlleleAxis.Y;
			}
			else if( selIndex == (int) AlleleAxis.Y )
			{
				allele2AxisComboBox.SelectedIndex			=	(int) AlleleAxis.X;
			}
			allele2AxisComboBox.SelectedIndexChanged		+=	new EventHandler( allele2AxisComboBox_SelectedIndexChanged );
		}

		private void allele2AxisComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( bIsInitialing == true )
			{
				return;
			}

			// Mirror of allele1AxisComboBox_SelectedIndexChanged with the two boxes swapped.
			int selIndex									=	allele2AxisComboBox.SelectedIndex;
			allele1AxisComboBox.SelectedIndexChanged		-=	new EventHandler( allele1AxisComboBox_SelectedIndexChanged );
			if( selIndex == (int) AlleleAxis.X )
			{
				allele1AxisComboBox.SelectedIndex			=	(int) AlleleAxis.Y;
			}
			else if( selIndex == (int) AlleleAxis.Y )
			{
				allele1AxisComboBox.SelectedIndex			=	(int) AlleleAxis.X;
			}
			allele1AxisComboBox.SelectedIndexChanged		+=	new EventHandler( allele1AxisComboBox_SelectedIndexChanged );
		}

		private void allele1ProbeTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( bIsInitialing == true )
			{
				return;
			}

			int selIndex									=	allele1ProbeTypeComboBox.SelectedIndex;
			allele2ProbeTypeComboBox.SelectedIndexChanged	-=	new EventHandler( allele2ProbeTypeComboBox_SelectedIndexChanged );
			// With two items in each box, a pick here moves the other box to the opposite item.
			// Example: items P and Q; choosing index 0 here sets the other box to index 1 and
			// allele2ProbeType to Q.
			if( allele1ProbeTypeComboBox.Items.Count == 2 && allele2ProbeTypeComboBox.Items.Count == 2 )
			{
				if( selIndex == 0 )
				{
					allele2ProbeTypeComboBox.SelectedIndex	=	1;
					allele2ProbeType						=	(string) probeTypeList[ 1 ];
				}
				else if( selIndex == 1 )
				{
					allele2ProbeTypeComboBox.SelectedIndex	=	0;
					allele2ProbeType						=	(string) probeTypeList[ 0 ];
				}
			}
			else if( selIndex == allele2ProbeTypeComboBox.SelectedIndex )
			{
				allele2ProbeTypeComboBox.SelectedIndex		=	-1;
				allele2ProbeType							=	"";
			}
			allele2ProbeTypeComboBox.SelectedIndexChanged	+=	new EventHandler( allele2ProbeTypeComboBox_SelectedIndexChanged );
		}

		private void allele2ProbeTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( bIsInitialing == true )
			{
				return;
			}

			// Mirror of allele1ProbeTypeComboBox_SelectedIndexChanged with the two boxes swapped.
			int selIndex									=	allele2ProbeTypeComboBox.SelectedIndex;
			allele1ProbeTypeComboBox.SelectedIndexChanged	-=	new EventHandler( allele1ProbeTypeComboBox_SelectedIndexChanged );
			if( allele1ProbeTypeComboBox.Items.Count == 2 && allele2ProbeTypeComboBox.Items.Count == 2 )
			{
				if( selIndex == 0 )
				{
					allele1ProbeTypeComboBox.SelectedIndex	=	1;
					allele1ProbeType						=	(string) probeTypeList[ 1 ];
				}
				else if( selIndex == 1 )
				{
					allele1ProbeTypeComboBox.SelectedIndex	=	0;
					allele1ProbeType						=	(string) probeTypeList[ 0 ];
				}
			}
			else if( selIndex == allele1ProbeTypeComboBox.SelectedIndex )
			{
				allele1ProbeTypeComboBox.SelectedIndex		=	-1;
				allele1ProbeType							=	"";
			}
			allele1ProbeTypeComboBox.SelectedIndexChanged	+=	new EventHandler( allele1ProbeTypeComboBox_SelectedIndexChanged );
		}

		/// <summary>
		/// Called by the constructor, Restore Default and Open. Each call overwrites the fields,
		/// callColors and the controls from the given setup, but never touches
		/// genoTypeLabelingSetup itself.
		/// </summary>
		private void Initialize( GenoTypeLabelingSetup labelSetup )
		{
			// A null setup leaves the field defaults and the designer's control values in place.
			if( labelSetup == null )
			{
				return;
			}

			allele1Symbol									=	labelSetup.Allele1Symbol;
			allele2Symbol									=	labelSetup.Allele2Symbol;

			allele1ProbeType								=	labelSetup.Allele1ProbeType;
			allele2ProbeType								=	labelSetup.Allele2ProbeType;

			allele1Axis										=	labelSetup.Allele1Axis;
			allele2Axis										=	labelSetup.Allele2Axis;

			// All six call colours are copied into callColors, and SetupColorSettings then pushes
			// them onto the buttons.
			callColors[ (int) SNPCallDefinition.Allele11 ]	=	labelSetup.GetCallColor( SNPCallDefinition.Allele11 );
			callColors[ (int) SNPCallDefinition.Allele12 ]	=	labelSetup.GetCallColor( SNPCallDefinition.Allele12 );
			callColors[ (int) SNPCallDefinition.Allele22 ]	=	labelSetup.GetCallColor( SNPCallDefinition.Allele22 );
			callColors[ (int) SNPCallDefinition.NTC ]		=	labelSetup.GetCallColor( SNPCallDefinition.NTC );
			callColors[ (int) SNPCallDefinition.NoCall ]	=	labelSetup.GetCallColor( SNPCallDefinition.NoCall );
			callColors[ (int) SNPCallDefinition.Invalid ]	=	labelSetup.GetCallColor( SNPCallDefinition.Invalid );

			// The labels are refreshed again by the TextChanged handlers when SetupAlleleSettings
			// writes the symbols below.
			UpdateCallSymbol();
			SetupAlleleSettings( labelSetup );
			SetupColorSettings();
		}
		
		/// <summary>
		/// Reads the controls rather than the fields, so it writes exactly what the dialog shows.
		/// It expects IsDataValid to have passed, since it indexes Text[0] of both symbol boxes.
		/// </summary>
		private void UpdateData( GenoTypeLabelingSetup labelSetup )
		{
			labelSetup.Allele1Symbol						=	allele1TextBox.Text[ 0 ];
			labelSetup.Allele2Symbol						=	allele2TextBox.Text[ 0 ];
			
			if( m_bProbeTypeOrderFixed )
			{
				labelSetup.Allele1ProbeType					=	allele1ProbeTypeLabel.Text;
				labelSetup.Allele2ProbeType					=	allele2ProbeTypeLabel.Text;
			}
			else
			{
				// Every caller has run IsDataValid first, which rejects an index of -1, so
				// SelectedItem is set here.
				labelSetup.Allele1ProbeType						=	allele1ProbeTypeComboBox.SelectedItem.ToString();
				labelSetup.Allele2ProbeType						=	allele2ProbeTypeComboBox.SelectedItem.ToString();
			}
			
			// Casts the axis index straight back to AlleleAxis, which is the reverse of the cast
			// in SetupAlleleSettings.
			labelSetup.Allele1Axis							=	(AlleleAxis) allele1AxisComboBox.SelectedIndex;
			labelSetup.Allele2Axis							=	(AlleleAxis) allele2AxisComboBox.SelectedIndex;

			labelSetup.SetCallColor( SNPCallDefinition.Allele11,	allele11ColorPickerButton.SelectedColor );
			labelSetup.SetCallColor( SNPCallDefinition.Allele12,	allele12ColorPickerButton.SelectedColor );
			labelSetup.SetCallColor( SNPCallDefinition.Allele22,	allele22ColorPickerButton.SelectedColor );
			labelSetup.SetCallColor( SNPCallDefinition.NTC,			ntcColorPickerButton.SelectedColor );
			labelSetup.SetCallColor( SNPCallDefinition.NoCall,		noCallColorPickerButton.SelectedColor );
			labelSetup.SetCallColor( SNPCallDefinition.Invalid,		invalidColorPickerButton.SelectedColor );

			labelSetup.UpdateCallBitmaps();
			// On OK, path changes from the full path given to SetDataCollectionMode to the bare
			// trimmed name, and SetupName returns that afterwards. The fresh copies built by Save
			// as and Save as Default leave it as it is, so the setup's own name still passes
			// IsDataValid.
			if( labelSetup == this.genoTypeLabelingSetup )
			{
				this.path = this.textBoxName.Text.Trim();
			}
		}

		private void SetupAlleleSettings( GenoTypeLabelingSetup labelSetup)
		{
			// Raised while the items are refilled and the stored selections restored. The pairing
			// handlers then return early instead of flipping or clearing the other box partway
			// through.
			bIsInitialing									=	true;

			// Setting Text raises TextChanged, and bIsInitialing does not stop it, so the symbol
			// is validated and the call labels refresh here.
			allele1TextBox.Text								=	allele1Symbol.ToString();
			allele2TextBox.Text								=	allele2Symbol.ToString();
			// Fixed order shows the first two entries of probeTypeList as read-only text, so the
			// list needs at least two. The setup's stored probe types are not used on this path.
			if( m_bProbeTypeOrderFixed )
			{
				// For an entry that is not a string, as gives null, which leaves the text box
				// empty.
				allele1ProbeTypeLabel.Text					=	probeTypeList[0] as string;
				allele2ProbeTypeLabel.Text					=	probeTypeList[1] as string;

				allele1ProbeTypeComboBox.Visible			=	false;
				allele2ProbeTypeComboBox.Visible			=	false;
			}
			else
			{
				// Clearing the items resets the selection, which raises SelectedIndexChanged; the
				// flag set above makes the pairing handlers ignore it.
				allele1ProbeTypeComboBox.Items.Clear();
				allele2ProbeTypeComboBox.Items.Clear();
				foreach( String strProbeType in probeTypeList )
				{
					allele1ProbeTypeComboBox.Items.Add( strProbeType );
					allele2ProbeTypeComboBox.Items.Add( strProbeType );
				}

				int allele1Index							=	-1;
				int allele2Index							=	-1;

				int index									=	0;
				foreach( string strProbeType in probeTypeList )
				{
					// The first match wins when probeTypeList holds duplicates. A stored type not
					// in the list leaves the index at -1, which means no selection.
					if( allele1Index == -1 && labelSetup.Allele1ProbeType == strProbeType )
					{
						allele1Index						=	index;
					}
					if( allele2Index == -1 && labelSetup.Allele2ProbeType == strProbeType )
					{
						allele2Index						=	index;
					}
					if( allele1Index != -1 && allele2Index != -1 )
					{
						break;
					}
					index								++;
				}
				// An index of -1 shows the box with no selection.
				allele1ProbeTypeComboBox.SelectedIndex	=	allele1Index;
				allele2ProbeTypeComboBox.SelectedIndex	=	allele2Index;
			
				allele1ProbeTypeLabel.Visible			=	false;
				allele2ProbeTypeLabel.Visible			=	false;
			}


			// Items are cleared before being added, so repeated Initialize calls do not pile up
			// duplicate entries.
			allele1AxisComboBox.Items.Clear();
			allele1AxisComboBox.Items.AddRange( new object[] { "X-axis", "Y-axis" } );
			allele1AxisComboBox.SelectedIndex				=	(int) allele1Axis;
			
			allele2AxisComboBox.Items.Clear();
			allele2AxisComboBox.Items.AddRange( new object[] { "X-axis", "Y-axis" } );
			allele2AxisComboBox.SelectedIndex				=	(int) allele2Axis;
			bIsInitialing									=	false;
		}

		private void SetupColorSettings()
		{
			// A button's position in this array is used as its SNPCallDefinition index into
			// callColors. The order must follow those enum values, and the lookup loop reads MAX
			// entries.
			colorPickerButtonsMap					=	new ColorPickerButton[]	
			{
														allele11ColorPickerButton,
														allele12ColorPickerButton,
														allele22ColorPickerButton,
														ntcColorPickerButton,
														noCallColorPickerButton,
														invalidColorPickerButton
			};

			allele11ColorPickerButton.SelectedColor	=	callColors[ (int) SNPCallDefinition.Allele11 ];
			allele12ColorPickerButton.SelectedColor	=	callColors[ (int) SNPCallDefinition.Allele12 ];
			allele22ColorPickerButton.SelectedColor	=	callColors[ (int) SNPCallDefinition.Allele22 ];
			ntcColorPickerButton.SelectedColor		=	callColors[ (int) SNPCallDefinition.NTC ];
			noCallColorPickerButton.SelectedColor	=	callColors[ (int) SNPCallDefinition.NoCall ];
			invalidColorPickerButton.SelectedColor	=	callColors[ (int) SNPCallDefinition.Invalid ];
			// Repaints the form and its child controls so the buttons show the new colours.
			this.Refresh();
		}

		private int GetCallingButtonIndexFromColorPickerButtonMap( ColorPickerButton callingButton )
		{
			// Also stores the result in colorIndex, which colorPaletteDialog_ItemClick reads.
			colorIndex								=	-1;
			// Example: a click on noCallColorPickerButton matches at index 4, its position in
			// colorPickerButtonsMap.
			for( int index = 0; index < (int) SNPCallDefinition.MAX; index++ )
			{
				if( callingButton.Equals( this.colorPickerButtonsMap[ index ] ) )
				{
					colorIndex						=	index;
					break;
				}
			}
			return( colorIndex );
		}

		/// <summary>
		/// Returns true and clears the error only for one digit or upper-case letter. Any other
		/// content sets the error that IsDataValid checks before OK and the saves.
		/// </summary>
		private bool ValidateTextBoxCharacter( TextBox textBox )
		{
			bool			bIsValid				=	false;
			if( textBox.Text.Length >= 1 )
			{
				// Keeps only the first character, which also covers text set from code, where
				// MaxLength does not apply. The regex is unanchored but sees at most one
				// character, so it accepts one digit or A–Z. CharacterCasing.Upper has already
				// converted typed lower case.
				textBox.Text						=	textBox.Text[ 0 ].ToString();
			}

			System.Text.RegularExpressions.Regex r	=	new System.Text.RegularExpressions.Regex("[0-9A-Z]" );
			// Example: "7" passes, while "-" or empty text fails and shows "Illegal character
			// used." beside the box.
			if( r.IsMatch( textBox.Text ) )
			{
				this.errorProvider1.SetError( textBox, "" );
				bIsValid							=	true;
			}
			else
			{
				errorProvider1.SetError( textBox, "Illegal character used." );
			}
			return( bIsValid );
		}

		private void UpdateCallSymbol()
		{			
			// Example: symbols A and G give "Allele AA", "Allele AG" and "Allele GG".
			allele11Label.Text						=	"Allele " + this.allele1TextBox.Text + this.allele1TextBox.Text;
			allele12Label.Text						=	"Allele " + this.allele1TextBox.Text + this.allele2TextBox.Text;
			allele22Label.Text						=	"Allele " + this.allele2TextBox.Text + this.allele2TextBox.Text;			
		}


		/// <summary>
		/// Wired to the label's Click in InitializeComponent and has no body; the same holds for
		/// the two handlers below.
		/// </summary>
		private void allele22Label_Click(object sender, EventArgs e)
		{
		
		}

		private void allele12Label_Click(object sender, EventArgs e)
		{

		}

		private void allele11Label_Click(object sender, EventArgs e)
		{
		
		}

		private void saveDefault_click(object sender, EventArgs e)
		{
			// Validated first because UpdateData reads Text[0] and SelectedItem. A fresh setup is
			// filled, so the caller's one is untouched.
			if( IsDataValid() == true )
			{
				GenoTypeLabelingSetup labelSetup	=	new GenoTypeLabelingSetup();
				UpdateData( labelSetup );
				GenoTypeLabelingSetup.SaveAsDefault( labelSetup );
			}
		}

		/// <summary>
		/// Before loading, the stored default's probe types must match the ones on screen in the
		/// same order. Unlike Open, a swapped pair is refused here.
		/// </summary>
		private void restoreDefaultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string			probeType1, probeType2;
			if( m_bProbeTypeOrderFixed )
			{
				probeType1								=	this.allele1ProbeTypeLabel.Text;
				probeType2								=	this.allele2ProbeTypeLabel.Text;
			}
			else
			{
				// A box cleared by a selection handler, or left empty by a stored probe type
				// missing from probeTypeList, has no item: refused as IsDataValid refuses it.
				if( allele1ProbeTypeComboBox.SelectedIndex == -1 || allele2ProbeTypeComboBox.SelectedIndex == -1 )
				{
					MessageBox.Show("One of the probeTypes has not been assigned.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				probeType1								=	this.allele1ProbeTypeComboBox.SelectedItem.ToString();
				probeType2								=	this.allele2ProbeTypeComboBox.SelectedItem.ToString();
			}


			GenoTypeLabelingSetup labelSetup			=	GenoTypeLabelingSetup.GetDefault();
			// With no stored default, the values of a new GenoTypeLabelingSetup are used, carrying
			// the current probe types so the check below is not needed.
			if( labelSetup == null )
			{
				labelSetup								=	new GenoTypeLabelingSetup();
				labelSetup.Allele1ProbeType				=	probeType1;
				labelSetup.Allele2ProbeType				=	probeType2;
			}
			else if( labelSetup.Allele1ProbeType != probeType1 || labelSetup.Allele2ProbeType != probeType2 )
			{
				MessageBox.Show( "The default label setup is for different probe type set.", "Label Setup");
				return;
			}
			
			// Only the dialog's fields and controls change; the caller's setup waits for OK.
			Initialize( labelSetup );
		}

		/// <summary>
		/// The probe types on screen are read first, so a file for another probe type pair can be
		/// refused after it is opened.
		/// </summary>
		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string			probeType1, probeType2;
			GenoTypeLabelingSetup labelSetup			=	null;
			if( String.IsNullOrEmpty( szLabelFileLocation ) )
			{
				// Falls back to the default label directory on first use in the process.
				szLabelFileLocation						=	Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultGenoTypeLabelDirectory;
			}
			if( this.m_bProbeTypeOrderFixed )
			{
				probeType1								=	this.allele1ProbeTypeLabel.Text;
				probeType2								=	this.allele2ProbeTypeLabel.Text;
			}
			else
			{
				// As in Restore Default: a box with no item is refused before a file is chosen.
				if( allele1ProbeTypeComboBox.SelectedIndex == -1 || allele2ProbeTypeComboBox.SelectedIndex == -1 )
				{
					MessageBox.Show("One of the probeTypes has not been assigned.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				probeType1								=	this.allele1ProbeTypeComboBox.SelectedItem.ToString();
				probeType2								=	this.allele2ProbeTypeComboBox.SelectedItem.ToString();
			}

			this.openFileDialog1.Filter					=	"Genotyping Label files (*.glb)|*.glb|All files (*.*)|*.*";
			this.openFileDialog1.Title					=	"Open Genotyping Label File";
			this.openFileDialog1.FileName				=	"";
			this.openFileDialog1.InitialDirectory		=	szLabelFileLocation;

			if( openFileDialog1.ShowDialog() == DialogResult.OK )
			{
				// A null result means the file could not be read as a label setup, and nothing
				// changes.
				labelSetup								=	GenoTypeLabelingSetup.Open( openFileDialog1.FileName );
				if( labelSetup == null )
				{
					MessageBox.Show( "Error in opening the selected label file.", "Label Setup");
					return;
				}
				// The folder is remembered only after a file was chosen and opened.
				szLabelFileLocation						=	System.IO.Directory.GetParent( openFileDialog1.FileName ).FullName;
			}
			else
			{
				return;
			}


			// A file whose two probe types match the current ones in swapped order is accepted and
			// reversed, so allele 1 stays on the current first probe type. Example: current P then
			// Q, file Q then P.
			if( labelSetup.Allele1ProbeType == probeType2 && labelSetup.Allele2ProbeType == probeType1 )
			{
				labelSetup.ReverseProbeTypeDefinition();
			}
			else if( labelSetup.Allele1ProbeType != probeType1 || labelSetup.Allele2ProbeType != probeType2 )
			{
				MessageBox.Show( "The default label setup is for different probe type set.", "Label Setup");
				return;
			}

			Initialize( labelSetup );
		}

		/// <summary>
		/// Writes a validated copy of the current controls to a file the user picks, leaving the
		/// caller's setup untouched.
		/// </summary>
		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{

			// Validated first because UpdateData reads Text[0] and SelectedItem. A fresh setup is
			// filled, so the caller's one is untouched.
			if( IsDataValid() == true )
			{
				GenoTypeLabelingSetup labelSetup	=	new GenoTypeLabelingSetup();
				UpdateData( labelSetup );
				if( String.IsNullOrEmpty( szLabelFileLocation ) )
				{
					// Falls back to the default label directory on first use in the process, as
					// Open does.
					szLabelFileLocation				=	Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultGenoTypeLabelDirectory;
				}

				this.saveFileDialog1.Filter			=	"Genotyping Label files (*.glb)|*.glb|All files (*.*)|*.*";
				this.saveFileDialog1.Title			=	"Save Genotyping Label Setup As";
				this.saveFileDialog1.FileName		=	"";
				this.saveFileDialog1.InitialDirectory	=	szLabelFileLocation;

				// Cancelling writes nothing and leaves the remembered folder unchanged.
				if( this.saveFileDialog1.ShowDialog() == DialogResult.Cancel )
				{
					return;
				}
				// Any dialog result other than Cancel goes on to save under the chosen file name.
				GenoTypeLabelingSetup.SaveAs( labelSetup, saveFileDialog1.FileName );
				szLabelFileLocation					=	System.IO.Directory.GetParent( saveFileDialog1.FileName ).FullName;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// components owns errorProvider1, which was created with it in InitializeComponent, so
		/// disposing it also releases the error provider.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			alleleSettingsGroupBox = new System.Windows.Forms.GroupBox();
			allele2ProbeTypeLabel = new System.Windows.Forms.TextBox();
			allele1ProbeTypeLabel = new System.Windows.Forms.TextBox();
			allele2AxisComboBox = new System.Windows.Forms.ComboBox();
			allele1AxisComboBox = new System.Windows.Forms.ComboBox();
			allele2ProbeTypeComboBox = new System.Windows.Forms.ComboBox();
			allele1ProbeTypeComboBox = new System.Windows.Forms.ComboBox();
			allele2TextBox = new System.Windows.Forms.TextBox();
			allele1TextBox = new System.Windows.Forms.TextBox();
			label3 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			groupBox1 = new System.Windows.Forms.GroupBox();
			label11 = new System.Windows.Forms.Label();
			label10 = new System.Windows.Forms.Label();
			label9 = new System.Windows.Forms.Label();
			allele22Label = new System.Windows.Forms.Label();
			allele12Label = new System.Windows.Forms.Label();
			allele11Label = new System.Windows.Forms.Label();
			okButton = new System.Windows.Forms.Button();
			cancelButton = new System.Windows.Forms.Button();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.restoreDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.groupBoxName = new System.Windows.Forms.GroupBox();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.allele11ColorPickerButton = new Pelmemex.VelnoRia.ColorPickerButton();
			this.allele12ColorPickerButton = new Pelmemex.VelnoRia.ColorPickerButton();
			this.allele22ColorPickerButton = new Pelmemex.VelnoRia.ColorPickerButton();
			this.ntcColorPickerButton = new Pelmemex.VelnoRia.ColorPickerButton();
			this.noCallColorPickerButton = new Pelmemex.VelnoRia.ColorPickerButton();
			this.invalidColorPickerButton = new Pelmemex.VelnoRia.ColorPickerButton();
			alleleSettingsGroupBox.SuspendLayout();
			groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.menuStrip1.SuspendLayout();
			this.groupBoxName.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// alleleSettingsGroupBox
			// 
			alleleSettingsGroupBox.Controls.Add(this.allele2ProbeTypeLabel);
			alleleSettingsGroupBox.Controls.Add(this.allele1ProbeTypeLabel);
			alleleSettingsGroupBox.Controls.Add(this.allele2AxisComboBox);
			alleleSettingsGroupBox.Controls.Add(this.allele1AxisComboBox);
			alleleSettingsGroupBox.Controls.Add(this.allele2ProbeTypeComboBox);
			alleleSettingsGroupBox.Controls.Add(this.allele1ProbeTypeComboBox);
			alleleSettingsGroupBox.Controls.Add(this.allele2TextBox);
			alleleSettingsGroupBox.Controls.Add(this.allele1TextBox);
			alleleSettingsGroupBox.Controls.Add(label3);
			alleleSettingsGroupBox.Controls.Add(label2);
			alleleSettingsGroupBox.Controls.Add(label1);
			alleleSettingsGroupBox.Location = new System.Drawing.Point(3, 3);
			alleleSettingsGroupBox.Name = "alleleSettingsGroupBox";
			alleleSettingsGroupBox.Size = new System.Drawing.Size(298, 102);
			alleleSettingsGroupBox.TabIndex = 0;
			alleleSettingsGroupBox.TabStop = false;
			alleleSettingsGroupBox.Text = "Allele Settings";
			// 
			// allele2ProbeTypeLabel
			// 
			this.allele2ProbeTypeLabel.Location = new System.Drawing.Point(15, 71);
			this.allele2ProbeTypeLabel.MaxLength = 1;
			this.allele2ProbeTypeLabel.Name = "allele2ProbeTypeLabel";
			this.allele2ProbeTypeLabel.ReadOnly = true;
			this.allele2ProbeTypeLabel.Size = new System.Drawing.Size(84, 20);
			this.allele2ProbeTypeLabel.TabIndex = 12;
			// 
			// allele1ProbeTypeLabel
			// 
			this.allele1ProbeTypeLabel.Location = new System.Drawing.Point(15, 35);
			this.allele1ProbeTypeLabel.MaxLength = 1;
			this.allele1ProbeTypeLabel.Name = "allele1ProbeTypeLabel";
			this.allele1ProbeTypeLabel.ReadOnly = true;
			this.allele1ProbeTypeLabel.Size = new System.Drawing.Size(84, 20);
			this.allele1ProbeTypeLabel.TabIndex = 11;
			// 
			// allele2AxisComboBox
			// 
			allele2AxisComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			allele2AxisComboBox.FormattingEnabled = true;
			allele2AxisComboBox.Location = new System.Drawing.Point(218, 70);
			allele2AxisComboBox.Name = "allele2AxisComboBox";
			allele2AxisComboBox.Size = new System.Drawing.Size(57, 21);
			allele2AxisComboBox.TabIndex = 10;
			allele2AxisComboBox.SelectedIndexChanged += new System.EventHandler(this.allele2AxisComboBox_SelectedIndexChanged);
			// 
			// allele1AxisComboBox
			// 
			allele1AxisComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			allele1AxisComboBox.FormattingEnabled = true;
			allele1AxisComboBox.Location = new System.Drawing.Point(218, 34);
			allele1AxisComboBox.Name = "allele1AxisComboBox";
			allele1AxisComboBox.Size = new System.Drawing.Size(57, 21);
			allele1AxisComboBox.TabIndex = 9;
			allele1AxisComboBox.SelectedIndexChanged += new System.EventHandler(this.allele1AxisComboBox_SelectedIndexChanged);
			// 
			// allele2ProbeTypeComboBox
			// 
			allele2ProbeTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			allele2ProbeTypeComboBox.FormattingEnabled = true;
			allele2ProbeTypeComboBox.Location = new System.Drawing.Point(15, 71);
			allele2ProbeTypeComboBox.Name = "allele2ProbeTypeComboBox";
			allele2ProbeTypeComboBox.Size = new System.Drawing.Size(84, 21);
			allele2ProbeTypeComboBox.TabIndex = 8;
			allele2ProbeTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.allele2ProbeTypeComboBox_SelectedIndexChanged);
			// 
			// allele1ProbeTypeComboBox
			// 
			allele1ProbeTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			allele1ProbeTypeComboBox.FormattingEnabled = true;
			allele1ProbeTypeComboBox.Location = new System.Drawing.Point(15, 34);
			allele1ProbeTypeComboBox.Name = "allele1ProbeTypeComboBox";
			allele1ProbeTypeComboBox.Size = new System.Drawing.Size(84, 21);
			allele1ProbeTypeComboBox.TabIndex = 7;
			allele1ProbeTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.allele1ProbeTypeComboBox_SelectedIndexChanged);
			// 
			// allele2TextBox
			// 
			allele2TextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			allele2TextBox.Location = new System.Drawing.Point(134, 71);
			allele2TextBox.MaxLength = 1;
			allele2TextBox.Name = "allele2TextBox";
			allele2TextBox.Size = new System.Drawing.Size(38, 20);
			allele2TextBox.TabIndex = 6;
			allele2TextBox.TextChanged += new System.EventHandler(this.allele2TextBox_TextChanged);
			// 
			// allele1TextBox
			// 
			allele1TextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			allele1TextBox.Location = new System.Drawing.Point(134, 35);
			allele1TextBox.MaxLength = 1;
			allele1TextBox.Name = "allele1TextBox";
			allele1TextBox.Size = new System.Drawing.Size(38, 20);
			allele1TextBox.TabIndex = 5;
			allele1TextBox.TextChanged += new System.EventHandler(this.allele1TextBox_TextChanged);
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(205, 19);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(84, 13);
			label3.TabIndex = 2;
			label3.Text = "Scatter Plot Axis";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(17, 19);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(62, 13);
			label2.TabIndex = 1;
			label2.Text = "Probe Type";
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(116, 19);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(69, 13);
			label1.TabIndex = 0;
			label1.Text = "Allele Symbol";
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add(label11);
			groupBox1.Controls.Add(label10);
			groupBox1.Controls.Add(label9);
			groupBox1.Controls.Add(this.allele11ColorPickerButton);
			groupBox1.Controls.Add(this.allele12ColorPickerButton);
			groupBox1.Controls.Add(this.allele22ColorPickerButton);
			groupBox1.Controls.Add(this.ntcColorPickerButton);
			groupBox1.Controls.Add(this.noCallColorPickerButton);
			groupBox1.Controls.Add(this.invalidColorPickerButton);
			groupBox1.Controls.Add(allele22Label);
			groupBox1.Controls.Add(allele12Label);
			groupBox1.Controls.Add(allele11Label);
			groupBox1.Location = new System.Drawing.Point(3, 111);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(298, 111);
			groupBox1.TabIndex = 1;
			groupBox1.TabStop = false;
			groupBox1.Text = "Call Colors";
			// 
			// label11
			// 
			label11.AutoSize = true;
			label11.Location = new System.Drawing.Point(165, 82);
			label11.Name = "label11";
			label11.Size = new System.Drawing.Size(38, 13);
			label11.TabIndex = 15;
			label11.Text = "Invalid";
			// 
			// label10
			// 
			label10.AutoSize = true;
			label10.Location = new System.Drawing.Point(165, 52);
			label10.Name = "label10";
			label10.Size = new System.Drawing.Size(41, 13);
			label10.TabIndex = 14;
			label10.Text = "No Call";
			// 
			// label9
			// 
			label9.AutoSize = true;
			label9.Location = new System.Drawing.Point(165, 23);
			label9.Name = "label9";
			label9.Size = new System.Drawing.Size(29, 13);
			label9.TabIndex = 13;
			label9.Text = "NTC";
			// 
			// allele22Label
			// 
			allele22Label.AutoSize = true;
			allele22Label.Location = new System.Drawing.Point(24, 82);
			allele22Label.Name = "allele22Label";
			allele22Label.Size = new System.Drawing.Size(49, 13);
			allele22Label.TabIndex = 2;
			allele22Label.Text = "Allele YY";
			allele22Label.Click += new System.EventHandler(this.allele22Label_Click);
			// 
			// allele12Label
			// 
			allele12Label.AutoSize = true;
			allele12Label.Location = new System.Drawing.Point(24, 52);
			allele12Label.Name = "allele12Label";
			allele12Label.Size = new System.Drawing.Size(49, 13);
			allele12Label.TabIndex = 1;
			allele12Label.Text = "Allele XY";
			allele12Label.Click += new System.EventHandler(this.allele12Label_Click);
			// 
			// allele11Label
			// 
			allele11Label.AutoSize = true;
			allele11Label.Location = new System.Drawing.Point(24, 23);
			allele11Label.Name = "allele11Label";
			allele11Label.Size = new System.Drawing.Size(49, 13);
			allele11Label.TabIndex = 0;
			allele11Label.Text = "Allele XX";
			allele11Label.Click += new System.EventHandler(this.allele11Label_Click);
			// 
			// okButton
			// 
			okButton.AutoSize = true;
			okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			okButton.Dock = System.Windows.Forms.DockStyle.Top;
			okButton.Location = new System.Drawing.Point(149, 3);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(70, 23);
			okButton.TabIndex = 2;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			cancelButton.AutoSize = true;
			cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			cancelButton.Dock = System.Windows.Forms.DockStyle.Top;
			cancelButton.Location = new System.Drawing.Point(225, 3);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(70, 23);
			cancelButton.TabIndex = 3;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// menuStrip1
			// 
			this.menuStrip1.AutoSize = false;
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(304, 23);
			this.menuStrip1.TabIndex = 4;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator1,
            this.restoreDefaultToolStripMenuItem,
            this.saveAsDefaultToolStripMenuItem});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(37, 19);
			this.toolStripMenuItem1.Text = "File";
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
			this.openToolStripMenuItem.Text = "Open...";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
			this.saveAsToolStripMenuItem.Text = "Save as...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(222, 6);
			// 
			// restoreDefaultToolStripMenuItem
			// 
			this.restoreDefaultToolStripMenuItem.Name = "restoreDefaultToolStripMenuItem";
			this.restoreDefaultToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
			this.restoreDefaultToolStripMenuItem.Text = "Restore Custom with Default";
			this.restoreDefaultToolStripMenuItem.Click += new System.EventHandler(this.restoreDefaultToolStripMenuItem_Click);
			// 
			// saveAsDefaultToolStripMenuItem
			// 
			this.saveAsDefaultToolStripMenuItem.Name = "saveAsDefaultToolStripMenuItem";
			this.saveAsDefaultToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
			this.saveAsDefaultToolStripMenuItem.Text = "Save as Default";
			this.saveAsDefaultToolStripMenuItem.Click += new System.EventHandler(this.saveDefault_click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// groupBoxName
			// 
			this.groupBoxName.Controls.Add(this.textBoxName);
			this.groupBoxName.Location = new System.Drawing.Point(3, 228);
			this.groupBoxName.Name = "groupBoxName";
			this.groupBoxName.Size = new System.Drawing.Size(298, 45);
			this.groupBoxName.TabIndex = 5;
			this.groupBoxName.TabStop = false;
			this.groupBoxName.Text = "Name";
			this.groupBoxName.Visible = false;
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(7, 20);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(282, 20);
			this.textBoxName.TabIndex = 0;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(alleleSettingsGroupBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.groupBoxName, 0, 2);
			this.tableLayoutPanel1.Controls.Add(groupBox1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 3);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 23);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(304, 315);
			this.tableLayoutPanel1.TabIndex = 6;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.AutoSize = true;
			this.tableLayoutPanel2.ColumnCount = 3;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65.67796F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.32203F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
			this.tableLayoutPanel2.Controls.Add(okButton, 1, 0);
			this.tableLayoutPanel2.Controls.Add(cancelButton, 2, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 279);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(298, 33);
			this.tableLayoutPanel2.TabIndex = 6;
			// 
			// allele11ColorPickerButton
			// 
			this.allele11ColorPickerButton.AutoSize = true;
			this.allele11ColorPickerButton.Location = new System.Drawing.Point(79, 19);
			this.allele11ColorPickerButton.Name = "allele11ColorPickerButton";
			this.allele11ColorPickerButton.SelectedColor = System.Drawing.Color.Red;
			this.allele11ColorPickerButton.Size = new System.Drawing.Size(57, 21);
			this.allele11ColorPickerButton.TabIndex = 10;
			this.allele11ColorPickerButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// allele12ColorPickerButton
			// 
			this.allele12ColorPickerButton.AutoSize = true;
			this.allele12ColorPickerButton.Location = new System.Drawing.Point(79, 48);
			this.allele12ColorPickerButton.Name = "allele12ColorPickerButton";
			this.allele12ColorPickerButton.SelectedColor = System.Drawing.Color.Purple;
			this.allele12ColorPickerButton.Size = new System.Drawing.Size(57, 21);
			this.allele12ColorPickerButton.TabIndex = 10;
			this.allele12ColorPickerButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// allele22ColorPickerButton
			// 
			this.allele22ColorPickerButton.AutoSize = true;
			this.allele22ColorPickerButton.Location = new System.Drawing.Point(79, 78);
			this.allele22ColorPickerButton.Name = "allele22ColorPickerButton";
			this.allele22ColorPickerButton.SelectedColor = System.Drawing.Color.Blue;
			this.allele22ColorPickerButton.Size = new System.Drawing.Size(57, 21);
			this.allele22ColorPickerButton.TabIndex = 10;
			this.allele22ColorPickerButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// ntcColorPickerButton
			// 
			this.ntcColorPickerButton.AutoSize = true;
			this.ntcColorPickerButton.Location = new System.Drawing.Point(222, 19);
			this.ntcColorPickerButton.Name = "ntcColorPickerButton";
			this.ntcColorPickerButton.SelectedColor = System.Drawing.Color.Gray;
			this.ntcColorPickerButton.Size = new System.Drawing.Size(57, 21);
			this.ntcColorPickerButton.TabIndex = 16;
			this.ntcColorPickerButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// noCallColorPickerButton
			// 
			this.noCallColorPickerButton.AutoSize = true;
			this.noCallColorPickerButton.Location = new System.Drawing.Point(222, 48);
			this.noCallColorPickerButton.Name = "noCallColorPickerButton";
			this.noCallColorPickerButton.SelectedColor = System.Drawing.Color.Orange;
			this.noCallColorPickerButton.Size = new System.Drawing.Size(57, 21);
			this.noCallColorPickerButton.TabIndex = 17;
			this.noCallColorPickerButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// invalidColorPickerButton
			// 
			this.invalidColorPickerButton.AutoSize = true;
			this.invalidColorPickerButton.Location = new System.Drawing.Point(222, 78);
			this.invalidColorPickerButton.Name = "invalidColorPickerButton";
			this.invalidColorPickerButton.SelectedColor = System.Drawing.Color.Black;
			this.invalidColorPickerButton.Size = new System.Drawing.Size(57, 21);
			this.invalidColorPickerButton.TabIndex = 18;
			this.invalidColorPickerButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// AlleleSettingsDialog
			// 
			this.AcceptButton = okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.CancelButton = cancelButton;
			this.ClientSize = new System.Drawing.Size(304, 338);
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AlleleSettingsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Allele Settings";
			alleleSettingsGroupBox.ResumeLayout(false);
			alleleSettingsGroupBox.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.groupBoxName.ResumeLayout(false);
			this.groupBoxName.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
