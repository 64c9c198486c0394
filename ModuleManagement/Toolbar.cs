using System;
using System.Windows.Forms;

namespace ModuleManagement.Toolbar
{
    /// <summary>A view module's toolbar, as handed to the shell's context menu.</summary>
    public class VelnoRiaToolbar : ToolStrip
    {
    }

    /// <summary>
    /// A ToolStrip whose buttons take the first click even while its window is inactive: the click
    /// that activates the window is not swallowed.
    /// </summary>
    public class AlwaysClickToolStrip : ToolStrip
    {
        private const int WM_MOUSEACTIVATE = 0x21, MA_ACTIVATE = 1, MA_ACTIVATEANDEAT = 2;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
                m.Result = (IntPtr)MA_ACTIVATE;
        }
    }
}

namespace ModuleManagement.Exceptions
{
    public class PelmemexMethodNotImplementedException : NotImplementedException
    {
        public PelmemexMethodNotImplementedException(string message) : base(message) { }
    }
}

namespace ModuleManagement
{
    /// <summary>A failure reported by the analysis engine.</summary>
    public class EngineException : Exception
    {
        public EngineException(string message) : base(message) { }
    }

    /// <summary>A query or command sent to an engine module by name, with its argument and result.</summary>
    public class EngineQuery
    {
        public string Name { get; set; }
        public object Argument { get; set; }
        public object Result { get; set; }
    }

    /// <summary>A group of application menu items added to the shell.</summary>
    public class AppMenuGroup
    {
        public string Name { get; set; }
        public System.Collections.Generic.List<string> Items { get; } = new System.Collections.Generic.List<string>();
    }
}
