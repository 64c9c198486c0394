/*
 * Gives the modules one shared, process-wide table that maps an event name to a multicast
 * delegate. AddHandler and RemoveHandler change the table under a lock. Fire copies the delegate
 * under that lock and then calls each handler outside it. The remaining types are the EventArgs
 * payloads passed through Fire.
 */
using System;
using System.Collections.Generic;

namespace ModuleManagement
{
    /// <summary>
    /// The modules' event exchange: handlers register under a framework event or a plain name, and
    /// Fire calls every handler registered under that name with (sender, args), in the order added.
    /// </summary>
    public static class EventHub
    {
        /// <summary>
        /// Holds one combined delegate per name. It is shared by all callers, so every access locks
        /// on the dictionary.
        /// </summary>
        private static readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

        /// <summary>
        /// The key is evt.ToString(). A string registration with the same text therefore shares the
        /// same handler list.
        /// </summary>
        public static void AddHandler(FrameworkEvent evt, Delegate handler) { AddHandler(evt.ToString(), handler); }

        public static void AddHandler(string evt, Delegate handler)
        {
            lock (handlers)
            {
                Delegate d;
                // When the name is new, d is left null, and Combine(null, handler) simply returns
                // handler. Combine throws ArgumentException when delegate types differ, so all
                // handlers under one name must share a delegate type.
                handlers.TryGetValue(evt, out d);
                handlers[evt] = Delegate.Combine(d, handler);
            }
        }

        public static void RemoveHandler(FrameworkEvent evt, Delegate handler) { RemoveHandler(evt.ToString(), handler); }

        public static void RemoveHandler(string evt, Delegate handler)
        {
            lock (handlers)
            {
                Delegate d;
                // Remove takes out the last matching occurrence and leaves the list unchanged when
                // the handler is absent. Removing the final handler stores null, so Fire then
                // reports Fail.
                if (handlers.TryGetValue(evt, out d))
                    handlers[evt] = Delegate.Remove(d, handler);
            }
        }

        public static EventHubResult Fire(object sender, FrameworkEvent evt, EventArgs ea) { return Fire(sender, evt.ToString(), ea); }

        /// <summary>Fail when nothing is registered under the name.</summary>
        public static EventHubResult Fire(object sender, string evt, EventArgs ea)
        {
            Delegate d;
            // Only the lookup is locked. Delegates are immutable, so handlers that add or remove
            // handlers during Fire do not change the list being run and cannot deadlock.
            lock (handlers)
                handlers.TryGetValue(evt, out d);
            // Fail covers both a name never registered and one whose handlers were all removed.
            if (d == null)
                return EventHubResult.Fail;
            // Handlers run in the order added. An exception from one stops the rest.
            foreach (Delegate handler in d.GetInvocationList())
            {
                // DynamicInvoke passes exactly (sender, ea), so each handler needs two matching
                // parameters. A handler's exception is unwrapped from TargetInvocationException
                // and rethrown with its original stack trace.
                try { handler.DynamicInvoke(sender, ea); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            return EventHubResult.Success;
        }
    }

    /// <summary>Event arguments carrying one value.</summary>
    public class EventArg<T> : EventArgs
    {
        public EventArg(T value) { Value = value; }
        public T Value { get; set; }
    }

    /// <summary>One selected item: its key and, optionally, its data.</summary>
    public class KeyData
    {
        /// <summary>
        /// Data stays null with this constructor.
        /// </summary>
        public KeyData(string key) { Key = key; }
        public KeyData(string key, object data) { Key = key; Data = data; }
        public string Key { get; set; }
        public object Data { get; set; }
        /// <summary>
        /// Returns Key, so lists of KeyData display as their keys.
        /// </summary>
        public override string ToString() { return Key; }
    }

    public class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(string selectionProvider, List<KeyData> selection)
        {
            SelectionProvider = selectionProvider;
            // The list is stored as given, not copied, so later changes to it show through.
            Selection = selection;
        }
        public string SelectionProvider { get; set; }
        public List<KeyData> Selection { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object additionalInformation) { AdditionalInformation = additionalInformation; }
        public object AdditionalInformation { get; set; }
    }

    /// <summary>A call (pass/fail or genotype code) to set on the selected keys, with its parameters.</summary>
    public class UserCallEventArgs : EventArgs
    {
        /// <summary>
        /// SelectionProvider and Keys are not set here and stay null until the sender assigns them.
        /// </summary>
        public UserCallEventArgs(int call, string parameters)
        {
            Call = call;
            Parameters = parameters;
        }
        public int Call { get; set; }
        public string Parameters { get; set; }
        public string SelectionProvider { get; set; }
        public List<KeyData> Keys { get; set; }
    }

    public class GenericMessageEventArgs : EventArgs
    {
        public GenericMessageEventArgs(string message, object additionalInformation)
        {
            Message = message;
            AdditionalInformation = additionalInformation;
        }
        public string Message { get; set; }
        public object AdditionalInformation { get; set; }
    }

    public class ControllerMessageEventArgs : EventArgs
    {
        public ControllerMessageEventArgs(string message) { Message = message; }
        public string Message { get; set; }
    }

    public class AppMenuItemClickedEventArgs : EventArgs
    {
        public AppMenuItemClickedEventArgs(string menuItem) { MenuItem = menuItem; }
        public string MenuItem { get; set; }
    }

    public class AppMenuItemUpdateEventArgs : EventArgs
    {
        public AppMenuItemUpdateEventArgs(string menuItem) { MenuItem = menuItem; }
        public string MenuItem { get; set; }
        /// <summary>
        /// Enabled defaults to true, so a handler sets it only to disable the item.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
    }

    public class EventHubQueryArgs : EventArgs
    {
        public EventHubQueryArgs(string query) { Query = query; }
        public string Query { get; set; }
        /// <summary>
        /// A handler fills Result, and the sender reads it after Fire. It stays null when no
        /// handler answers.
        /// </summary>
        public object Result { get; set; }
    }

    /// <summary>The engine's sub-analysis type, which the handler may change, and whether the chip is a DID chip.</summary>
    public class SubAnalysisTypeEventArgs : EventArgs
    {
        /// <summary>
        /// SubAnalysisType has a setter so a handler can replace it before the sender reads it
        /// back. IsDIDChip is fixed at construction.
        /// </summary>
        public SubAnalysisTypeEventArgs(int subAnalysisType, bool isDIDChip)
        {
            SubAnalysisType = subAnalysisType;
            IsDIDChip = isDIDChip;
        }
        public int SubAnalysisType { get; set; }
        public bool IsDIDChip { get; }
    }
}
