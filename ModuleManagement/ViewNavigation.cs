using System;
using System.Collections.Generic;

namespace ModuleManagement
{
    /// <summary>
    /// A view as it was at one moment: its tree node, module GUID and state, the selection, and
    /// (for undo steps) the engine changes recorded for it. TimeStamp identifies the entry.
    /// </summary>
    public class ViewNavigationState
    {
        public ViewNavigationState(string viewNodeName, string viewPath, string guid)
        {
            ViewNodeName = viewNodeName;
            ViewPath = viewPath;
            Guid = guid;
            TimeStamp = DateTime.Now;
        }
        public string ViewNodeName { get; set; }
        public string ViewPath { get; set; }
        public string Guid { get; set; }
        public object ViewState { get; set; }
        public DateTime TimeStamp { get; set; }
        public string SelectionProvider { get; set; }
        public List<KeyData> Selection { get; set; }
        public List<object> ChangeList { get; set; }
        public string DisplayAction { get; set; }
        public string DisplayName { get; set; }
        public override string ToString() { return string.Format("{0} {1} {2:T}", DisplayAction, string.IsNullOrEmpty(DisplayName) ? ViewNodeName : DisplayName, TimeStamp); }
    }

    /// <summary>The back and forward stacks of view navigation; popping an empty stack gives null.</summary>
    public class ViewNavigationMemento
    {
        public Stack<ViewNavigationState> BackStack { get; } = new Stack<ViewNavigationState>();
        public Stack<ViewNavigationState> ForwardStack { get; } = new Stack<ViewNavigationState>();
        public void PushBackState(ViewNavigationState vns) { BackStack.Push(vns); }
        public void PushForwardState(ViewNavigationState vns) { ForwardStack.Push(vns); }
        public ViewNavigationState PopBackState() { return BackStack.Count > 0 ? BackStack.Pop() : null; }
        public ViewNavigationState PopForwardState() { return ForwardStack.Count > 0 ? ForwardStack.Pop() : null; }
        public void ClearForwardNavigationStack() { ForwardStack.Clear(); }
        public void ClearAll() { BackStack.Clear(); ForwardStack.Clear(); }
    }

    /// <summary>The undo and redo stacks of user calls; peeking an empty stack gives null.</summary>
    public class UndoMemento
    {
        public Stack<ViewNavigationState> UndoStack { get; } = new Stack<ViewNavigationState>();
        public Stack<ViewNavigationState> RedoStack { get; } = new Stack<ViewNavigationState>();
        public void PushUndo(ViewNavigationState vns) { UndoStack.Push(vns); }
        public void PushRedo(ViewNavigationState vns) { RedoStack.Push(vns); }
        public ViewNavigationState PeekUndo() { return UndoStack.Count > 0 ? UndoStack.Peek() : null; }
        public ViewNavigationState PeekRedo() { return RedoStack.Count > 0 ? RedoStack.Peek() : null; }
        public void ClearRedo() { RedoStack.Clear(); }
        public void Clear() { UndoStack.Clear(); RedoStack.Clear(); }
    }
}
