// Stand-in for DevExpress.XtraBars (DevExpress WinForms bars; not to be had): the bar manager and its
// menu items map onto a plain WinForms MenuStrip built from the main menu's links at EndInit.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarItem : Component
    {
        BarItemVisibility visibility;
        public BarItem() { MenuItem = new ToolStripMenuItem(); MenuItem.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs(this)); }
        public ToolStripMenuItem MenuItem { get; }
        public string Caption { get => MenuItem.Text; set => MenuItem.Text = value; }
        public int Id { get; set; }
        public string Name { get => MenuItem.Name; set => MenuItem.Name = value; }
        /// <summary>
        /// OnlyInCustomizing shows the item in this stub, whereas DevExpress shows it only while
        /// the bars are being customized.
        /// </summary>
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; MenuItem.Visible = value != BarItemVisibility.Never; } }
        public event ItemClickEventHandler ItemClick;
        public void PerformClick() => MenuItem.PerformClick();
    }

    public class BarButtonItem : BarItem { }

    public class BarSubItem : BarItem
    {
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        internal void BuildMenu()
        {
            foreach (var link in LinksPersistInfo)
            {
                (link.Item as BarSubItem)?.BuildMenu();
                if (!MenuItem.DropDownItems.Contains(link.Item.MenuItem)) MenuItem.DropDownItems.Add(link.Item.MenuItem);
            }
        }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DisableCustomization { get; set; }
        public bool DrawDragBorder { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class Bar
    {
        public string BarName { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public string Text { get; set; }
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        public BarOptions OptionsBar { get; } = new BarOptions();
    }

    public class BarDockControl : Control { }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { }
        public BarManager(IContainer container) { container?.Add(this); }
        public List<Bar> Bars { get; } = new List<Bar>();
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public Control Form { get; set; }
        public List<BarItem> Items { get; } = new List<BarItem>();
        public Bar MainMenu { get; set; }
        public int MaxItemId { get; set; }
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();
        public MenuStrip MenuStrip { get; private set; }
        public void BeginInit() { }
        public void EndInit()
        {
            // Only the main menu becomes visible; DevExpress also shows the other Bars, which this
            // stub ignores.
            if (MainMenu == null || Form == null || MenuStrip != null) return;
            MenuStrip = new MenuStrip { Text = MainMenu.Text, Dock = DockStyle.Top };
            foreach (var link in MainMenu.LinksPersistInfo)
            {
                (link.Item as BarSubItem)?.BuildMenu();
                MenuStrip.Items.Add(link.Item.MenuItem);
            }
            Form.Controls.Add(MenuStrip);
        }
    }
}
