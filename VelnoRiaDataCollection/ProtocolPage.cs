/*
 * Edits a thermal protocol as grid rows and converts between those rows and a
 * ProtocolModelTemplate. ShowPage fills the grid from the run information's protocol through
 * ShowProtocol. ReadProtocol rebuilds a template from the rows, and validation, the estimated-time
 * label, Save and Apply all use that result. Open and Save move a template to and from XML files
 * with XmlSerializer. Apply marshals onto the control's thread with Invoke, stores the protocol
 * and then has the main form update.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// Wizard page for the thermal protocol: one row per step (slice). Rows with the same segment
    /// number make one segment, run Repeat times; PCR marks amplification cycles. A protocol can
    /// be opened from or saved to an XML file.
    /// </summary>
    public class ProtocolPage : UserControl, IPageUpdate, IPageValidation
    {
        private GUIExecutor gui;
        private GUIEnvironment env;
        private DataGridView grid = new DataGridView();
        private Label labelTime = new Label();

        public ProtocolPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            grid.Bounds = new Rectangle(20, 20, 640, 300);
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Segment", HeaderText = "Segment" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Repeat", HeaderText = "Repeat" });
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "PCR", HeaderText = "PCR cycle" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Temperature", HeaderText = "Temperature (C)" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Duration", HeaderText = "Duration (s)" });
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Capture", HeaderText = "Capture image" });
            // Each finished cell edit re-reads every row to refresh the time. While any row fails
            // to parse, the label stays empty.
            grid.CellEndEdit += (s, e) => ShowEstimatedTime();
            Button open = new Button { Text = "Open...", Bounds = new Rectangle(20, 330, 90, 28) };
            Button save = new Button { Text = "Save...", Bounds = new Rectangle(120, 330, 90, 28) };
            open.Click += buttonOpen_Click;
            save.Click += buttonSave_Click;
            labelTime.Bounds = new Rectangle(230, 335, 400, 22);
            Controls.AddRange(new Control[] { grid, open, save, labelTime });
        }

        private void ShowProtocol(ProtocolModelTemplate protocol)
        {
            grid.Rows.Clear();
            // Segments are numbered from 1 by their position, not by their names. Every slice row
            // repeats its segment's Repeat and PCR values.
            for (int i = 0; i < protocol.Segments.Count; i++)
            {
                // The cast throws InvalidCastException if the list holds any other segment type.
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)protocol.Segments[i];
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                {
                    grid.Rows.Add(i + 1, segment.Repeat, segment.PCRCycle, slice.Temperature, slice.Duration, slice.CaptureImage);
                }
            }
            ShowEstimatedTime();
        }

        /// <summary>
        /// A null or empty cell gives the caller's default. Otherwise Convert.ChangeType converts
        /// the value, so "12" becomes 12 for int, while text such as "abc" throws FormatException,
        /// which ReadProtocol lets through.
        /// </summary>
        private static T Cell<T>(DataGridViewRow row, string column, T empty)
        {
            object value = row.Cells[column].Value;
            return value == null || value.ToString().Length == 0 ? empty : (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>The protocol the rows make; a row that doesn't parse throws FormatException.</summary>
        private ProtocolModelTemplate ReadProtocol()
        {
            ProtocolModelTemplate protocol = new ProtocolModelTemplate();
            ProtocolSegmentTemplate segment = null;
            // This value together with a null segment means no segment has been read yet. The null
            // check is what forces a new segment on the first row.
            int segmentNumber = int.MinValue;
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow) continue;
                // A blank Segment cell takes the current segment's number, so the row joins the
                // segment above it.
                int number = Cell(row, "Segment", segmentNumber);
                // A segment starts only when the number differs from the row before it. Rows
                // numbered 1, 1, 2, 1 therefore give three segments, and the last 1 is not merged
                // with the first.
                if (segment == null || number != segmentNumber)
                {
                    // Repeat and PCR are read only from the first row of each segment, and later
                    // rows' values are ignored. A blank Repeat defaults to 1.
                    segment = new ProtocolSegmentTemplate { Name = "Segment " + number, Repeat = Cell(row, "Repeat", 1), PCRCycle = Cell(row, "PCR", false) };
                    protocol.Segments.Add(segment);
                    segmentNumber = number;
                }
                // A missing temperature becomes NaN so that ValidatePage can report it. A missing
                // duration becomes 0.
                segment.Slices.Add(new ProtocolSliceTemplate
                {
                    Temperature = Cell(row, "Temperature", double.NaN),
                    Duration = Cell(row, "Duration", 0),
                    CaptureImage = Cell(row, "Capture", false)
                });
            }
            return protocol;
        }

        private void ShowEstimatedTime()
        {
            try
            {
                // The estimate is rounded to whole seconds before display, so 3725.4 shows as
                // 01:02:05.
                labelTime.Text = "Estimated time: " + TimeSpan.FromSeconds(Math.Round(ReadProtocol().GetEstimatedProtocolTime()));
            }
            catch
            {
                // Any failure, including a row that does not parse, clears the label instead of
                // showing an error.
                labelTime.Text = "";
            }
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Protocol files (*.xml)|*.xml", Title = "Open Protocol" })
            {
                // Cancelling leaves the rows as they are.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    using (FileStream stream = File.OpenRead(dialog.FileName))
                    {
                        // A read or XML failure throws before ShowProtocol runs, so the grid keeps
                        // its old rows. A successful read replaces all of them.
                        ShowProtocol((ProtocolModelTemplate)new XmlSerializer(typeof(ProtocolModelTemplate)).Deserialize(stream));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("The protocol could not be read:\n" + ex.Message, "Open Protocol");
                }
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Protocol files (*.xml)|*.xml", Title = "Save Protocol" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // The rows are read before File.Create, so a row that does not parse fails
                    // before the chosen file is created or emptied.
                    ProtocolModelTemplate protocol = ReadProtocol();
                    using (FileStream stream = File.Create(dialog.FileName))
                    {
                        new XmlSerializer(typeof(ProtocolModelTemplate)).Serialize(stream, protocol);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("The protocol could not be saved:\n" + ex.Message, "Save Protocol");
                }
            }
        }

        public void ShowPage()
        {
            // With no stored protocol, the page starts from an empty template and so shows no
            // rows.
            ShowProtocol(env.ChipRunInformation.Protocol ?? new ProtocolModelTemplate());
        }

        public void UpdatePage()
        {
        }

        public void ValidatePage(List<string> errors, List<string> warnings)
        {
            ProtocolModelTemplate protocol;
            try
            {
                protocol = ReadProtocol();
            }
            catch
            {
                // Any parse failure yields this single error, and the remaining checks are
                // skipped.
                errors.Add("Every step needs a number for segment, repeat, temperature and duration");
                return;
            }
            if (protocol.Segments.Count == 0)
            {
                errors.Add("The protocol has no step");
                return;
            }
            foreach (ProtocolSegmentTemplate segment in protocol.Segments)
            {
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                {
                    // The check runs once per slice, so one bad segment can add the same message
                    // several times. Its Repeat is tested again on each of its slices.
                    if (double.IsNaN(slice.Temperature) || slice.Duration < 0 || segment.Repeat < 1)
                        errors.Add("Every step needs a temperature, a duration of 0 s or more and a repeat of 1 or more");
                }
            }
        }

        /// <summary>Stores the protocol in the run information (on the page's thread, waiting for it).</summary>
        public void Apply()
        {
            // Invoke runs the delegate on the control's thread and blocks the caller until it
            // finishes. An exception from ReadProtocol comes back out of Invoke to the caller. The
            // main form is told to update only after the protocol has been stored.
            Invoke((MethodInvoker)(() =>
            {
                env.ChipRunInformation.Protocol = ReadProtocol();
                gui.GUIEnvironment.MainForm.UpdateProtocol();
            }));
        }
    }
}
