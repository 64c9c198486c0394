// Stand-in for DevExpress.XtraEditors (DevExpress WinForms editors; not to be had): plain WinForms
// controls with the members the program calls (ComboBoxEdit, SimpleButton, PanelControl, XtraMessageBox...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public class KeyShortcut { public KeyShortcut(Keys key) { Key = key; } public Keys Key { get; } }
    public class AppearanceOptions { public bool UseBackColor { get; set; } public bool UseBorderColor { get; set; } }
    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public LinearGradientMode GradientMode { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }
    public class SerializableAppearanceObject : AppearanceObject { }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }
    public class UserLookAndFeel
    {
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; } = true;
        public bool UseWindowsXPTheme { get; set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Ellipsis, Delete, OK, Plus, Minus, Redo, Undo, Down, Up, Left, Right, Combo, Close, DropDown, Glyph }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, ImageLocation imageLocation,
            Image image, KeyShortcut shortcut, SerializableAppearanceObject appearance, string toolTip, object tag, object superTip, bool enableImageTransparency)
        { Kind = kind; Caption = caption; }
        public ButtonPredefines Kind { get; }
        public string Caption { get; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public bool AutoHeight { get; set; } = true;
        public string Name { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public void BeginInit() { }
        public void EndInit() { }
    }
    public class RepositoryItemTextEdit : RepositoryItem { }

    /// <summary>The combo's items, kept in the WinForms ComboBox that shows them.</summary>
    public class ComboBoxItemCollection : IEnumerable
    {
        readonly ComboBox.ObjectCollection items;
        public ComboBoxItemCollection(ComboBox owner) { items = owner.Items; }
        public int Add(object item) => items.Add(item);
        public void AddRange(ICollection collection) { foreach (object o in collection) items.Add(o); }
        public void Clear() => items.Clear();
        public bool Remove(object item) { bool had = items.Contains(item); items.Remove(item); return had; }
        public int Count => items.Count;
        public object this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        public RepositoryItemComboBox() : this(new ComboBox()) { }
        internal RepositoryItemComboBox(ComboBox owner) { Items = new ComboBoxItemCollection(owner); }
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();
        public TextEditStyles TextEditStyle { get; set; }
        public ComboBoxItemCollection Items { get; }
        public DefaultBoolean AllowNullInput { get; set; }
        public int DropDownRows { get; set; } = 7;
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }

    public class XtraUserControl : UserControl { }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);
    }

    public class SimpleButton : Button
    {
        readonly ToolTip tip = new ToolTip();
        string toolTip;
        public string ToolTip { get => toolTip; set { toolTip = value; tip.SetToolTip(this, value); } }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public new BorderStyles BorderStyle { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public void BeginInit() { }
        /// <summary>
        /// Appearance.BackColor is applied only here, so unlike DevExpress, a later change does not
        /// repaint the panel.
        /// </summary>
        public void EndInit() { if (Appearance.Options.UseBackColor) BackColor = Appearance.BackColor; }
    }

    /// <summary>A drop-down list whose EditValue is the selected item.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemComboBox(this);
            SelectedIndexChanged += (s, e) => EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
        public RepositoryItemComboBox Properties { get; }
        public object MenuManager { get; set; }
        /// <summary>
        /// Only an item of the list can be chosen, because WinForms ignores a SelectedItem outside
        /// its items; DevExpress's ComboBoxEdit keeps such a value.
        /// </summary>
        public object EditValue { get => SelectedItem; set { if (value == null) SelectedIndex = -1; else SelectedItem = value; } }
        public event EventHandler EditValueChanged;
    }
}
