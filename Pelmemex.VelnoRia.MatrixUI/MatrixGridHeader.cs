/*
 * Draws one header strip beside a matrix grid: column numbers or names along the top (Horz), row
 * numbers or names down the side (Vert), or the corner cell where they meet (Corner). Each paint
 * redraws the strip from the MatrixGridCtrl's draw lists and records a hit rectangle per header.
 * Mouse and tooltip handling then map pointer positions back to row or column indices through
 * those rectangles. Hovering shades one header, a left-button drag shades a range between an
 * anchor and the current header, and the click or release handlers pass selections to the grid
 * control. The two sizing methods choose a font and return a header depth for the owner to lay out
 * the splitter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Collections.Generic;
using Pelmemex.VelnoRia.UIControls;

namespace Pelmemex.VelnoRia.MatrixUI
{
	public class MatrixGridHeader : UserControl, IMatrixGridCtrlListener
	{
		/// <summary>
		/// Created only when the orientation seen during construction is not Corner, and asks for
		/// its text through tooltip_UpdateTooltip each time it is about to show.
		/// </summary>
		private Pelmemex.VelnoRia.UIControls.SingleTooltipForm tooltip;

		private System.ComponentModel.IContainer components = null;

		MatrixGridLayout mgl;
		public MatrixGridLayout GridLayout
		{
			get { return mgl; }
			set
			{
				mgl = value;
			}

		}

		public enum OrientationEnum
		{
			Vert,
			Horz,
			Corner
		}
		/// <summary>
		/// Selects which of the three drawing, hit-testing and selection branches every method
		/// follows.
		/// </summary>
		protected OrientationEnum orientation = OrientationEnum.Vert;

		public OrientationEnum Orientation
		{
			get 
			{
				return orientation;
			}

			set
			{
				orientation = value;
			}
		}

		protected MatrixGridCtrl gridctrl = null;
		public MatrixGridCtrl GridCtrl
		{
			get {return gridctrl;}
			set
			{
				gridctrl = value;
			}

		}
		/// <summary>
		/// Maps a row or column index to the rectangle it occupied at the last paint, in unscrolled
		/// coordinates; rebuilt from empty on every draw.
		/// </summary>
		private Hashtable hitRects = new Hashtable();
		/// <summary>
		/// When true, headers show one-based index numbers and the sizing methods measure digit
		/// strings; when false they show the grid's row or column names.
		/// </summary>
		public bool ShowNumericIndex = true;
		/// <summary>
		/// Sample text measured by the sizing methods when neither numeric indices nor name
		/// averaging replaces it.
		/// </summary>
		public string FitString = "XXXXXX";
		/// <summary>
		/// Lower and upper font sizes handed to FontFitter; MinFontSize is also the fallback size
		/// when no header depth fits.
		/// </summary>
		static public float MinFontSize = 5.0F;
		static public float MaxFontSize = 12.0F;
		/// <summary>
		/// Bounds on the header depth, in pixels, that CalculateSplitterWidth searches between.
		/// </summary>
		public Size MinHeaderSize = new Size(16, 16);
		public Size MaxHeaderSize = new Size(48,48);
		string fontFace = "Veranda";
		public string FontFace
		{
			get { return fontFace; }
			set { fontFace = value;}
		}

		bool autoFit = true;

		public bool AutoFit
		{
			get { return autoFit; }
			set { autoFit = value; }
		}

		bool vertText = false;
		public bool VertText
		{
			get { return vertText; }
			set { vertText = value; }
		}


		/// <summary>
		/// Font size used by CalculateSplitterWidthNew; when adjustFont is true FitFont may
		/// overwrite it, so a fitted size persists into later calls.
		/// </summary>
		float fontSize = 12.0F;

		public float FontSize
		{
			get { return fontSize; }
			set { fontSize = value; }
		}


		/// <summary>
		/// Font shared by every header label; the sizing methods dispose and replace it, and
		/// drawing creates an 8-point one if none exists.
		/// </summary>
		System.Drawing.Font ftText = null;

		public System.Drawing.Font FontText
		{
			get { return ftText; }
			set 
			{
				// The previous font is disposed as soon as a new one is assigned, so a caller must
				// not keep drawing with the font it replaced.
				if(ftText != null)
				{
					ftText.Dispose();
				}

				ftText = value; 
			}
		}

		
		public MatrixGridHeader()
		{

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			if (orientation != OrientationEnum.Corner)
			{
				tooltip = new Pelmemex.VelnoRia.UIControls.SingleTooltipForm();
				tooltip.UpdateTooltip += new Pelmemex.VelnoRia.UIControls.SingleTooltipForm.TooltipUpdateEventHandler(tooltip_UpdateTooltip);
				tooltip.AddControl(this);
				tooltip.Offset = new System.Drawing.Point(20, 20);
				tooltip.TipDelayMS = 250;

			}
		}

		/// <summary>
		/// Runs before the tooltip shows and clears the text first, so a pointer outside every
		/// header, or over the corner, leaves it empty.
		/// </summary>
		private void tooltip_UpdateTooltip(object sender, SingleTooltipForm.TooltipUpdateEventArgs e)
		{
			tooltip.TipText = string.Empty;

			int index = this.HitTest(e.mouseLocation);
			if (index >= 0)
			{
				if (orientation == OrientationEnum.Horz)
				{
					tooltip.TipText = gridctrl.ColumnNames[index].ToString();
				}
				else if (orientation == OrientationEnum.Vert)
				{
					tooltip.TipText = gridctrl.RowNames[index].ToString();
				}
			}
		}

		/// <summary>
		/// Picks a font and returns the header depth needed to show the sample text, or -1 without
		/// a grid control. Horz returns a height, Vert a width, and Corner falls through to 16.
		/// </summary>
		public int CalculateSplitterWidth()
		{
		
            if (gridctrl == null)
    			return -1;


			string testString = this.FitString;

			// determine the max index by calculating the larger size of the rows or cols and then
			// creating a dummy string of that length
			if (ShowNumericIndex)
			{
				// The sample becomes the digits of the larger matrix dimension, never shorter than
				// two: a 12 by 384 matrix measures "384", and an 8 by 12 matrix measures "99".
				int maxindex = System.Math.Max(gridctrl.MatrixSize.Width, gridctrl.MatrixSize.Height);
				if (maxindex < 100)
				{
					maxindex = 99;
				}

				string indexstring = maxindex.ToString();
				testString = indexstring;

		
			}

			Graphics gc = this.CreateGraphics();
			Rectangle testBounds = new Rectangle(0,0, gridctrl.CellSize.Width, gridctrl.CellSize.Height);

			if (Orientation == OrientationEnum.Horz)
			{
				// fit it to the height
				float minRowFontSize = 6.0F;
				float rowFontSize = 12.0F;

				testBounds = new Rectangle(0,0,gridctrl.CellSize.Width, this.MinHeaderSize.Height);

				// First tries horizontal text inside one cell width and the minimum header height;
				// on success the depth is the measured text height plus two pixels of margin.
				bool ret = FontFitter.FitFont(gc, fontFace, 
					testBounds, testString, MaxFontSize, minRowFontSize, ref rowFontSize, false);

				if (ret)
				{
					if (ftText != null)
						ftText.Dispose();

					ftText = new Font(this.fontFace, rowFontSize);

					Size sz = TextRenderer.MeasureText(testString, ftText);
					vertText = false;
					return sz.Height + 2;
				}
				else
				{
					vertText = true;

					// Horizontal text did not fit, so the loop grows the height one pixel at a
					// time from MinHeaderSize.Height up to, but not including,
					// MaxHeaderSize.Height, and returns the first height at which FitFont succeeds
					// with its last argument true. Each pass resets the starting size to 12.
					for(int i = this.MinHeaderSize.Height; i < this.MaxHeaderSize.Height; i++)
					{
						rowFontSize = 12.0F;

						testBounds = new Rectangle(0,0,gridctrl.CellSize.Width, i-2);

						ret = FontFitter.FitFont(gc, fontFace, 
							testBounds, testString, MaxFontSize, minRowFontSize, ref rowFontSize, true);

						if (ret)
						{
							if (ftText != null)
								ftText.Dispose();

							ftText = new Font(this.fontFace, rowFontSize);
							return i;
						}
					}

					// if we get here things are so fucked pick another route
					if (ftText != null)
						ftText.Dispose();

					// No height in range fitted, so the smallest font is used with the largest
					// header height.
					ftText = new Font(this.fontFace, MinFontSize);

					return this.MaxHeaderSize.Height;
				}
			}
			else if(Orientation == OrientationEnum.Vert)
			{
				// fit it to the width
				float minRowFontSize = MinFontSize;
				float rowFontSize = 12.0F;

				vertText = false;
			
				// Grows the width from MinHeaderSize.Width, fitting into i minus 2 pixels by one
				// cell height; for example with a 16 to 48 range it tries 14-pixel-wide bounds
				// first and returns 16 if that succeeds.
				for(int i = MinHeaderSize.Width; i < MaxHeaderSize.Width; i++)
				{

					rowFontSize = 12.0F;

					testBounds = new Rectangle(0,0,i-2,gridctrl.CellSize.Height);

					bool ret = FontFitter.FitFont(gc, fontFace, 
						testBounds, testString, MaxFontSize, minRowFontSize, ref rowFontSize, false);

					if (ret)
					{
						if (ftText != null)
							ftText.Dispose();

						ftText = new Font(this.fontFace, rowFontSize);
						return i;
					}
				}

					// if we get here things are so fucked pick another route
				if (ftText != null)
					ftText.Dispose();

				ftText = new Font(this.fontFace, MinFontSize);

				return MaxHeaderSize.Width;

			}

			// Reached only for the Corner orientation.
			return 16;


		}

		/// <summary>
		/// Builds a sample string, rebuilds ftText at fontSize, and returns the sample's measured
		/// width in pixels, or -1 without a grid control.
		/// </summary>
		public int CalculateSplitterWidthNew(bool adjustFont)
		{
			if (gridctrl == null)
				return -1;


			string testString = this.FitString;

			// determine the max index by calculating the larger size of the rows or cols and then
			// creating a dummy string of that length
			if (ShowNumericIndex)
			{
				// Numeric mode uses one X per digit of the larger matrix dimension plus one more;
				// 1536 gives five X's, and anything below 100 is treated as 999, giving four.
				int maxindex = System.Math.Max(gridctrl.MatrixSize.Width, gridctrl.MatrixSize.Height);
				if (maxindex < 100)
				{
					maxindex = 999;
				}

				string indexstring = maxindex.ToString();

				testString = "";

				for(int i = 0; i < indexstring.Length; i++)
					testString += "X";

				testString += "X";
			}
			else if (autoFit)
			{
				// iterate out the string lengths
				// count the longest and see if it is > X chars
				// set the testString to be that dude on the target length of chars.

				System.Collections.IDictionaryEnumerator theList = null;

				// Horz averages the column names and every other orientation averages the row
				// names.
				if (orientation == OrientationEnum.Horz)
				{
					theList = gridctrl.ColumnNames.GetEnumerator();
				}
				else
				{
					theList = gridctrl.RowNames.GetEnumerator();
				}

				double acc = 0.0;
				int count = 0;
				while(theList.MoveNext())
				{
					// Values that are not strings, or are empty, are left out of both the total
					// and the count.
					string s = theList.Value as string;

					if (!string.IsNullOrEmpty(s))
					{
						acc += s.Length;
						count++;
					}
				}

				// make a test string using an average of all the names.
				if (count > 0)
				{
					testString = "";

					// The average name length is rounded up: names of length 2, 3 and 1 average
					// 2.0 and give "XX"; if no name counts, FitString stays the sample.
					double avg = acc / (double)count;

					int l2 = (int) Math.Ceiling(avg);

					for(int i = 0; i < l2; i++)
						testString += "X";
				}



			}


			// try to fit initial string
			Size testBounds = Size.Empty;

			// Only row headers keep horizontal text; column and corner headers switch to vertical
			// text.
			if( orientation == OrientationEnum.Vert)
				vertText = false;
			else
				vertText = true;

			// switched to vertical.

			if (vertText)
				testBounds = new Size(MaxHeaderSize.Height, gridctrl.CellSize.Width - 2);
			else
				testBounds = new Size(MaxHeaderSize.Width, gridctrl.CellSize.Height - 2);


			Graphics gc = CreateGraphics();

			if (adjustFont)
			{ 
				FontFitter.FitFont(gc, fontFace,
					testBounds, testString, MaxFontSize, MinFontSize, ref fontSize);
			}

			if (ftText != null)
				ftText.Dispose();

			// The font is rebuilt even when adjustFont is false, so the returned width always
			// reflects the current fontSize.
			ftText = new Font(this.fontFace, fontSize);

			Size testsz = TextRenderer.MeasureText(testString, ftText);

			gc.Dispose();
			return testsz.Width;
		}

		/// <summary>
		/// Renders the whole header, including parts scrolled out of view, into a new 24-bit bitmap
		/// the caller owns; returns null without a grid control.
		/// </summary>
		public Bitmap GetBitmap()
		{
			if (gridctrl == null)
			{
				return null;
			}

			Bitmap ret = null;

			// Horz spans every column plus one pixel, for example 10 columns of 20 pixels give
			// 201; Vert spans every row, and Corner matches the client area.
			Rectangle rt = new Rectangle(0,0, gridctrl.CellSize.Width * gridctrl.MatrixSize.Width + 1, this.ClientRectangle.Height + 1);

			if (Orientation == OrientationEnum.Vert)
				rt = new Rectangle(0,0, this.ClientRectangle.Width + 1, gridctrl.CellSize.Height * gridctrl.MatrixSize.Height + 1);

			if (Orientation == OrientationEnum.Corner)
				rt = new Rectangle(0,0, this.ClientRectangle.Width + 1, this.ClientRectangle.Height + 1);
			
			ret = new Bitmap(rt.Width, rt.Height, PixelFormat.Format24bppRgb);

			using(Graphics gc = Graphics.FromImage(ret))
			{

				// The paint arguments get the full bitmap rectangle, while drawing receives it
				// shrunk by one pixel per side and with noTranslate set so the scroll offset is
				// not applied.
				PaintEventArgs pea = new PaintEventArgs(gc, rt);
				rt.Inflate(-1,-1);
				DrawMatrixGridHeader(gc, pea, true, rt);
			}


			return ret;

		}

		private void DrawMatrixGridHeader(Graphics gc, PaintEventArgs e, bool noTranslate, Rectangle rc)
		{
            
            // Hit rectangles are replaced on every paint, so hit testing always reflects the most
            // recently drawn layout.
            hitRects = new Hashtable();

			if (null == gridctrl)
				return;

			if (ftText == null)
            {
				ftText = new System.Drawing.Font(this.fontFace, 8);
            }
			gc.FillRectangle(Brushes.Gainsboro, rc.Left, rc.Top, rc.Width, rc.Height);

			// Shifting by the grid's scroll position keeps headers aligned with the scrolled
			// cells; HitTest subtracts the same offset to map the pointer back.
			if (Orientation == OrientationEnum.Horz && !noTranslate)
				gc.TranslateTransform(gridctrl.ScrollPosition.X, 0);
			else if (Orientation == OrientationEnum.Vert && !noTranslate)
   				gc.TranslateTransform(0, gridctrl.ScrollPosition.Y);

			Size gridSize = gridctrl.CalculateSize();



			if(Orientation == OrientationEnum.Corner)
			{
				// The border is drawn only when the corner is wider than 30 pixels; any
				// highlighted entry shades the whole corner green.
				if (rc.Width > 30)
					gc.DrawRectangle(Pens.DarkGray, rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
			
				if (Highlighed.Count > 0)
				{
					using (Brush br = new SolidBrush(Color.FromArgb(128,0,255,0)))
					{
						gc.FillRectangle(br, rc.Left , rc.Top, rc.Width - 1, rc.Height - 1);
					}
				}

				

			}
			else if (Orientation == OrientationEnum.Horz)
			{

				gc.DrawRectangle(Pens.DarkGray, rc.Left, rc.Top, gridSize.Width - 1, rc.Height - 1);

				// Holds the running x offset in pixels, advancing one cell width per drawn column
				// in DrawColumnList order.
				int columnIndex = 0;
					
				foreach(int colIndex in gridctrl.DrawColumnList)
				{
				
					{
						// A red overlay marks the column of the grid's hot-tracked cell; highlight
						// overlays drawn afterwards blend over it.
						if (gridctrl.HotTrackedWell != null &&
							gridctrl.HotTrackedWell.Column == colIndex)
						{
							using (Brush br = new SolidBrush(Color.FromArgb(128,255,0,0)))
							{
								gc.FillRectangle(br, columnIndex , 
									ClientRectangle.Top, 
									gridctrl.CellSize.Width, 
									ClientRectangle.Height);
							}
						}

						foreach(int highlighted in Highlighed)
						{
							if (colIndex == highlighted)
							{
								// Within a dragged range the anchor column gets a darker green
								// than the other highlighted columns.
								if (colIndex == hitAnchor)
								{
									using (Brush br = new SolidBrush(Color.FromArgb(128,0,128,0)))
									{
										gc.FillRectangle(br, columnIndex , 
											ClientRectangle.Top, 
											gridctrl.CellSize.Width, 
											ClientRectangle.Height);
									}
								}
								else
								{
									// highlight it
									using (Brush br = new SolidBrush(Color.FromArgb(128,0,255,0)))
									{
										gc.FillRectangle(br, columnIndex , 
											ClientRectangle.Top, 
											gridctrl.CellSize.Width, 
											ClientRectangle.Height);
									}
								}			


							}
						}


						RectangleF textRect = new RectangleF(columnIndex-1, ClientRectangle.Top, 
							gridctrl.CellSize.Width, ClientRectangle.Height);

						Rectangle hitRect =  new Rectangle(columnIndex, ClientRectangle.Top, 
							gridctrl.CellSize.Width, ClientRectangle.Bottom);

						// The rectangle is stored before the offset advances, so it covers the
						// column's own span.
						this.hitRects[colIndex] = hitRect;

						columnIndex += gridctrl.CellSize.Width;

						// The separator is drawn at the column's right edge, after the offset has
						// moved past it.
						gc.DrawLine(Pens.Black, columnIndex, ClientRectangle.Top, columnIndex, ClientRectangle.Bottom);



						StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
					
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;


						sf.Trimming = StringTrimming.EllipsisCharacter;

						// Labels are one-based, so column index 0 shows as "1".
						string theText = (colIndex + 1).ToString();

						if (!ShowNumericIndex)
						{
							theText = (string) gridctrl.ColumnNames[colIndex];
						}

						if (VertText)
						{
							// Vertical text is drawn turned a quarter (libgdiplus places DirectionVertical text at the wrong x).
							System.Drawing.Drawing2D.GraphicsState state = gc.Save();
							// Rotating about the cell centre and drawing into a rectangle with
							// width and height swapped and centred on the origin keeps the label
							// centred in its cell.
							gc.TranslateTransform(textRect.X + textRect.Width / 2, textRect.Y + textRect.Height / 2);
							gc.RotateTransform(90);
							gc.DrawString(theText, ftText, Brushes.Black, new RectangleF(-textRect.Height / 2, -textRect.Width / 2, textRect.Height, textRect.Width), sf);
							gc.Restore(state);
						}
						else
							gc.DrawString(theText, ftText, Brushes.Black, textRect, sf);
					}

				}
			}
			else if (Orientation == OrientationEnum.Vert)
			{
				// The border spans the full grid height rather than the visible client height, so
				// it scrolls with the rows.
				gc.DrawRectangle(Pens.DarkGray, rc.Left, rc.Top, rc.Width -1, gridSize.Height -1);

				int rowIndex = 0;


				foreach(int rowInd in gridctrl.DrawRowList)
				{
					if (gridctrl.HotTrackedWell != null &&
						gridctrl.HotTrackedWell.Row == rowInd)
					{
						using (Brush br = new SolidBrush(Color.FromArgb(128,255,0,0)))
						{
							gc.FillRectangle(br, ClientRectangle.Left, 
								rowIndex, 
								ClientRectangle.Width, 
								gridctrl.CellSize.Height);
						}
					}

					foreach(int highlighted in Highlighed)
					{
						if (rowInd == highlighted)
						{
							if (rowInd == hitAnchor)
							{
								using (Brush br = new SolidBrush(Color.FromArgb(128,0,128,0)))
								{
									gc.FillRectangle(br, ClientRectangle.Left, rowIndex, ClientRectangle.Width, 
										gridctrl.CellSize.Height);
								}
							}
							else
							{
								// highlight it
								using (Brush br = new SolidBrush(Color.FromArgb(128,0,255,0)))
								{
									gc.FillRectangle(br, ClientRectangle.Left, rowIndex, ClientRectangle.Width, 
										gridctrl.CellSize.Height);
								}
							}			


						}
					}


					RectangleF textRect = new RectangleF(ClientRectangle.Left-1, rowIndex+1, 
						ClientRectangle.Width-1, gridctrl.CellSize.Height);

					// When a calibration selector is present, the label moves right by one
					// checkbox glyph width to leave room for the box drawn at the left edge.
					if (GridLayout != null && GridLayout.CaliSelector != null)
					{
						Size sz = CheckBoxRenderer.GetGlyphSize(e.Graphics, CheckBoxState.CheckedNormal);
						textRect.X += sz.Width;
					}

					Rectangle hitRect = new Rectangle(ClientRectangle.Left, rowIndex ,
						ClientRectangle.Right - 0, gridctrl.CellSize.Height);

					

					this.hitRects[rowInd] = hitRect;

					rowIndex += gridctrl.CellSize.Height;
				
					gc.DrawLine(Pens.Black, ClientRectangle.Left, rowIndex, ClientRectangle.Right, rowIndex);


					StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
                  
					{
						string theText = (rowInd + 1).ToString();

						if (!ShowNumericIndex)
						{
							theText = (string) gridctrl.RowNames[rowInd];
						}

						// Row labels use the GDI+ vertical direction flag for vertical text rather
						// than a rotation.
						if (VertText)
							sf.FormatFlags = StringFormatFlags.DirectionVertical | StringFormatFlags.NoWrap;

						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;


						sf.Trimming = StringTrimming.EllipsisCharacter;


						gc.DrawString(theText, ftText, Brushes.Black, textRect, sf);

						if (GridLayout != null)
						{
							CheckBoxState state = CheckBoxState.UncheckedDisabled;

							if (GridLayout != null)
							{
								state = GridLayout.GetCheckStateForCalibrator(rowInd);
							}

							// A MixedHot state from GetCheckStateForCalibrator means no checkbox
							// is drawn for that row. Both callers pass the same Graphics as gc in
							// e, so the box follows the scroll translation too.
							if (state != CheckBoxState.MixedHot)
							{
								CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(rc.Left, (int) textRect.Top - 1), state);
							}
						}
					}
				}
			}

		}

		private void MatrixGridHeader_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics gc = e.Graphics;
			
			DrawMatrixGridHeader(gc, e, false, this.ClientRectangle);


		}

		/// <summary>
		/// Returns the index under the point, or -1 if none. Corner returns 1 for any point, and
		/// rows or columns share no pixels, so at most one rectangle can match.
		/// </summary>
		int HitTest(Point pt)
		{
			if (gridctrl == null)
				 return - 1;

			if (null == hitRects)
				return -1;

			if (Orientation == OrientationEnum.Corner)
				return 1;

			Point testPt = pt;

			if (Orientation == OrientationEnum.Horz)
			{
				testPt.Offset(-gridctrl.ScrollPosition.X, 0);
			}
			else if (Orientation == OrientationEnum.Vert)
			{
				testPt.Offset(0, -gridctrl.ScrollPosition.Y);
			}


			foreach(DictionaryEntry de in hitRects)
			{

				int key = (int) de.Key;
				Rectangle rc = (Rectangle) de.Value;

				if (rc.Contains(testPt))
					return key;
			}

			return -1;
		}

		/// <summary>
		/// Selects the clicked column, row or, for the corner, everything; Ctrl adds to the
		/// selection only when it is the sole modifier held.
		/// </summary>
		private void MatrixGridHeader_MouseClick(object sender, MouseEventArgs e)
		{
			int hit = this.HitTest(e.Location);

			if (hit >= 0)
			{
				// a drag across several headers is handled on mouse up
				if (hitAnchor >= 0 && hitAnchor != hit)
					return;

				hitAnchor = -1;
				Highlighed.Clear();
				this.Invalidate();

				if (Orientation == OrientationEnum.Corner)
				{
					gridctrl.SelectAll();
				}
				else if (Orientation == OrientationEnum.Horz)
				{
					gridctrl.SelectColumn(hit, ModifierKeys == Keys.Control);
				}
				else if (Orientation == OrientationEnum.Vert)
				{
					gridctrl.SelectRow(hit, ModifierKeys == Keys.Control);

					if (GridLayout != null)
					{
						// A row click also asks the layout to toggle that row's checkbox.
						GridLayout.ChangeCheckBoxState(hit);
					}
				}
			}
		}

		/// <summary>
		/// Index where the current left-button drag started, or -1 when no drag is in progress.
		/// </summary>
		int hitAnchor = -1;
		/// <summary>
		/// Indices shaded on the next paint: one hovered header, or the range returned by the grid
		/// control during a drag.
		/// </summary>
		List<int> Highlighed = new List<int>();
		

		void MatrixGridHeader_MouseDown(object sender, MouseEventArgs e)
		{
		}

		#region IMatrixGridCtrlListener Members

		public void PostMessage(MatrixGridCtrl.GridMessage msg, object obj)
		{
			// either our zoom factor or our scroll has changed
			// draw again
			if (msg == MatrixGridCtrl.GridMessage.ZoomChanged)
			{
				// A zoom change repaints at once, since the cell sizes behind every header
				// rectangle changed; a scroll change only queues a repaint.
				this.Refresh();
			}
			if (msg == MatrixGridCtrl.GridMessage.ScrollChanged)
			{
				this.Invalidate();
			}

		}

		#endregion

		private void MatrixGridHeader_MouseMove(object sender, MouseEventArgs e)
		{
			// With the left button held outside the corner, the first move records the anchor; if
			// the pointer started off every header the anchor stays -1 and the next move tries
			// again.
			if (MouseButtons == MouseButtons.Left && Orientation != OrientationEnum.Corner)
			{
				// are we dragging a selection
				if (hitAnchor < 0)
				{
					hitAnchor = this.HitTest(e.Location);
				}

				int curhit = this.HitTest(e.Location);

				if (hitAnchor == curhit)
					return; 

				// range mode on and we have only 1 hit
				// highlight the range
				if (curhit >= 0)
				{
					if(Orientation == OrientationEnum.Horz)
					{
						// The grid control supplies the range between anchor and pointer, which
						// replaces the highlight list outright.
						Highlighed = gridctrl.GetColumnRange(hitAnchor, curhit);
					}
					else
					{
						Highlighed = gridctrl.GetRowRange(hitAnchor, curhit);
					}
				}

				this.Invalidate();

				return;
			}

			// clear the hightlights
			Highlighed.Clear();


			int hit = this.HitTest(e.Location);

			if (hit >= 0)
			{
				// highlight it
				Highlighed.Add(hit);
			}

			this.Invalidate();
		}

		private void MatrixGridHeader_MouseLeave(object sender, EventArgs e)
		{
			// Leaving the control abandons any drag and clears every highlight.
			hitAnchor = -1;
			Highlighed.Clear();
			this.Invalidate();

		}

		private void MatrixGridHeader_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Left ||
				e.KeyCode == Keys.Right ||
				e.KeyCode == Keys.End ||
				e.KeyCode == Keys.Home ||
				e.KeyCode == Keys.PageDown ||
				e.KeyCode == Keys.PageUp ||
				e.KeyCode == Keys.Up ||
				e.KeyCode == Keys.Down)
			{
				// Navigation keys move the grid's selection, and the matrix grid is updated at
				// once so the change shows before the next idle paint.
				gridctrl.ShiftSelection(e.KeyCode, ModifierKeys == Keys.Control);

				if (GridLayout != null)
				{
					GridLayout.MatrixGrid.Update();
				}
			}
		}

		private void MatrixGridHeader_MouseHover(object sender, EventArgs e)
		{
		}



		/// <summary>
		/// Ends a drag: releasing outside every header cancels it, otherwise the range between
		/// anchor and release point is selected.
		/// </summary>
		private void MatrixGridHeader_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.hitAnchor < 0)
				return;
		
			int curHit = this.HitTest(e.Location);

			if (curHit < 0)
			{
				this.Highlighed.Clear();
				this.hitAnchor = -1;
				this.Invalidate();
				return;
			}

			// select range

			if (ModifierKeys != Keys.Control)
				gridctrl.ClearSelection();

			if (Orientation == OrientationEnum.Corner)
			{
				gridctrl.SelectAll();
			}
			else if( Orientation == OrientationEnum.Horz)
			{

				List<int> cols = gridctrl.GetColumnRange(hitAnchor, curHit);
				
				gridctrl.SelectColumns(cols, ModifierKeys == Keys.Control);
			}
			else
			{

				
				// After selecting the rows, each row in the range has its checkbox toggled once.
				List<int> rows = gridctrl.GetRowRange(hitAnchor, curHit);
				gridctrl.SelectRows(rows, ModifierKeys == Keys.Control);
				// select all of these rows
				
				// select everything between these two.
				foreach(int hitLine in rows)
				{
					// tell the matrix grid to toggle the check mark state
					// it knows based on the ui if it can be changed
					if (GridLayout != null)
					{
						GridLayout.ChangeCheckBoxState(hitLine);
					}

				}
			}

			// we only want to do this once per group.
			this.Highlighed.Clear();

			this.hitAnchor = -1;
			this.Invalidate();
		}

		/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Only the designer container is disposed here.
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.SuspendLayout();
		// 
		// MatrixGridHeader
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.DoubleBuffered = true;
		this.Name = "MatrixGridHeader";
		this.Size = new System.Drawing.Size(123, 25);
		this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MatrixGridHeader_KeyUp);
		this.MouseLeave += new System.EventHandler(this.MatrixGridHeader_MouseLeave);
		this.MouseHover += new System.EventHandler(this.MatrixGridHeader_MouseHover);
		this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MatrixGridHeader_MouseMove);
		this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MatrixGridHeader_MouseClick);
		this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MatrixGridHeader_MouseDown);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.MatrixGridHeader_Paint);
		this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MatrixGridHeader_MouseUp);
		this.ResumeLayout(false);

	}
	#endregion

	}
}
