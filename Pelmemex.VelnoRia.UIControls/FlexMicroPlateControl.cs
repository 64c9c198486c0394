/*
 * Lays out one toggle button per block of a chip, in the chip's column arrangement, for choosing
 * active blocks. Initialize can be called again because it clears the old buttons and rebuilds
 * them from the chip's active, used, time and name arrays. Used blocks are greyed, dated and
 * disabled. Each toggle writes its state back into the array that GetActiveBlocks returned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.DataModel;

namespace Pelmemex.VelnoRia.UIControls
{
    /// <summary>
    /// Sub-array (block) picker of a block-tracked chip: one toggle per block laid out as on the
    /// chip; blocks earlier runs used are shown with their date and can't be picked. Picking sets
    /// the chip definition's active blocks. ChipMessage shows a note beside the blocks.
    /// </summary>
    public class FlexMicroPlateControl : UserControl
    {
        private Panel panelBlocks = new Panel();
        private Label labelMessage = new Label();

        public FlexMicroPlateControl()
        {
            panelBlocks.Bounds = new Rectangle(0, 0, 220, 220);
            labelMessage.Bounds = new Rectangle(225, 0, 115, 120);
            labelMessage.ForeColor = Color.DarkRed;
            Controls.Add(panelBlocks);
            Controls.Add(labelMessage);
        }

        public string ChipMessage
        {
            get { return labelMessage.Text; }
            set { labelMessage.Text = value; }
        }

        public void Initialize(ChipDefinition chip)
        {
            // Clearing first lets Initialize be called again for another chip without leftover
            // buttons or an old message.
            panelBlocks.Controls.Clear();
            labelMessage.Text = "";
            ChipDefinition.ChamberInfo info = chip.CamberInformation;
            bool[] active = info.GetActiveBlocks();
            bool[] used = info.GetUsedBlocks();
            DateTime[] times = info.GetBlockAcquisitionTimes();
            string[] names = info.GetBlockAbreviatedNames();
            int columns = Math.Max(1, info.NumOfBlocks.X);
            // The number of rows is rounded up: 10 blocks in 4 columns gives 3 rows, and the cells
            // are 220 / 4 = 55 pixels wide.
            int rows = Math.Max(1, (active.Length + columns - 1) / columns);
            int width = panelBlocks.Width / columns, height = panelBlocks.Height / rows;
            for (int i = 0; i < active.Length; i++)
            {
                int block = i;
                // A used array that is missing or too short means the block is treated as unused.
                bool isUsed = used != null && i < used.Length && used[i];
                CheckBox toggle = new CheckBox
                {
                    Appearance = Appearance.Button,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Bounds = new Rectangle((i % columns) * width + 2, (i / columns) * height + 2, width - 4, height - 4),
                    Text = (names[i].Length > 0 ? names[i] : (i + 1).ToString()) + (isUsed && times != null && i < times.Length ? "\n" + times[i].ToShortDateString() : ""),
                    Checked = active[i],
                    Enabled = !isUsed,
                    BackColor = isUsed ? Color.LightGray : SystemColors.Control
                };
                // The toggle changes only the element of the active array that this block owns;
                // block is copied from i so each handler keeps its own index.
                toggle.CheckedChanged += (s, e) => active[block] = toggle.Checked;
                panelBlocks.Controls.Add(toggle);
            }
        }
    }
}
