/*
 * Hosts a RangeBar control on a ToolStrip or StatusStrip so it can sit beside other strip items.
 * The inner bar is built before the host's base constructor runs. The RangeMinimum and
 * RangeMaximum properties pass straight through to it. Its RangeChanged and RangeChanging events
 * are re-raised from the host while the control is hosted, so strip users can subscribe without
 * reaching into the inner bar.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Layout;
using System.Drawing;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
    /// <summary>
    /// Limits the designer to offering this item on ToolStrip and StatusStrip surfaces only.
    /// </summary>
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    [DesignerCategory("code")]
    public class ToolStripRangeBar : ToolStripControlHost
    {
        private IContainer components;

        /// <summary>
        /// Yields null if the hosted control is not a RangeBar, so the range properties below would
        /// then throw when read or set.
        /// </summary>
        public RangeBar RangeBar => Control as RangeBar;

        public int RangeMinimum
        {
            get => RangeBar.RangeMinimum;
            set => RangeBar.RangeMinimum = value;
        }

        public int RangeMaximum
        {
            get => RangeBar.RangeMaximum;
            set => RangeBar.RangeMaximum = value;
        }

        public event RangeChangedEventHandler RangeChanged;
        public event RangeChangedEventHandler RangeChanging;

        /// <summary>
        /// Matches the 200 by 22 size given to the inner bar in CreateControlInstance, so the host
        /// and the control start out the same size.
        /// </summary>
        protected override Size DefaultSize => new Size(200, 22);

        /// <summary>
        /// AutoSize is turned off on the host so the strip keeps the fixed item size, while the
        /// inner bar keeps AutoSize on.
        /// </summary>
        public ToolStripRangeBar() : base(CreateControlInstance())
        {
            this.AutoSize = false;
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// ToolStripControlHost calls this when it starts hosting the control; the handlers
        /// re-raise the bar's events from this item.
        /// </summary>
        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
            (control as RangeBar).RangeChanged += new RangeChangedEventHandler(rangeBar_RangeChanged);
            (control as RangeBar).RangeChanging += new RangeChangedEventHandler(rangeBar_RangeChanging);
        }

        /// <summary>
        /// Removing a fresh delegate works because delegates compare equal when their target and
        /// method match, so this undoes the subscription above.
        /// </summary>
        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
            (control as RangeBar).RangeChanged -= new RangeChangedEventHandler(rangeBar_RangeChanged);
            (control as RangeBar).RangeChanging -= new RangeChangedEventHandler(rangeBar_RangeChanging);
        }

        /// <summary>
        /// Static because it must build the control before the base constructor runs, when no
        /// instance members are usable yet.
        /// </summary>
        private static Control CreateControlInstance()
        {
            RangeBar bar = new RangeBar();
            bar.AutoSize = true;
            bar.Size = new Size(200, 22);
            return bar;
        }

        /// <summary>
        /// The original sender, the inner RangeBar, is passed on unchanged, so subscribers see the
        /// bar and not this host item.
        /// </summary>
        private void rangeBar_RangeChanged(object sender, EventArgs e)
        {
            if (RangeChanged != null)
            {
                RangeChanged(sender, e);
            }
        }

        private void rangeBar_RangeChanging(object sender, EventArgs e)
        {
            if (RangeChanging != null)
            {
                RangeChanging(sender, e);
            }
        }

        /// <summary>
        /// Disposes the optional component container first, then lets the base class dispose the
        /// hosted control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }

}
