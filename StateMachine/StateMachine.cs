/*
 * Models hierarchical, parallel state machines and advances them one event at a time. States,
 * junctions and nested machines are nodes joined by transitions. Adding a transition to a
 * machine's Transitions list wires it into its nodes' incoming and outgoing lists, and adding a
 * state links its raised events to the parent machine. Events raised by states or environments
 * bubble through parent machines to the executor, which queues them. Start enters each top-level
 * machine along its default transitions; each Step offers one event to every top-level machine,
 * running event actions, following the first matching transition through junctions, and performing
 * exit and entry actions across the hierarchy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace StateMachine {
    #region StateMachine classes

    /// <summary>
    /// A composite state holding child nodes and the transitions among them. CurrentState records
    /// which child is active on the path to the active leaf, and the machine relays its children's
    /// raised events upward.
    /// </summary>
    public class StateMachine : State {
        /// <summary>
        /// Written by the executor while entering and changing states, and read by StepMachine and
        /// the preview checks; it stays null until the machine is entered.
        /// </summary>
        protected State currentState;

        public ObservableCollection<Node> States {
            get { return states; }
        }

        public ObservableCollection<Transition> Transitions {
            get { return transitions; }
        }

        public State CurrentState {
            get { return currentState; }
            set { currentState = value; }
        }

        /// <summary>
        /// Holds states, nested machines and junctions alike; only State items get event forwarding
        /// and a parent link when added.
        /// </summary>
        protected ObservableCollection<Node> states = new ObservableCollection<Node>();
        protected ObservableCollection<Transition> transitions = new ObservableCollection<Transition>();

        public StateMachine() {
            // Subscribed in the constructor so that every later add or remove keeps parent links
            // and node transition lists in step with these collections.
            states.CollectionChanged += states_CollectionChanged;
            transitions.CollectionChanged += transitions_CollectionChanged;
        }

        /// <summary>
        /// Mirrors the machine's transition list into each endpoint's node lists, so StepMachine
        /// can find a state's options through OutgoingTransitions alone. The sync happens only at
        /// add and remove; changing SourceNode or DestinationNode of a transition already in the
        /// list leaves the old nodes' lists as they were.
        /// </summary>
        private void transitions_CollectionChanged(object sender, CollectionChangedEventArgs<Transition> e) {
            foreach (Transition t in e.OldItems) {
                // DefaultState is one shared pseudo-source for the initial transitions of every
                // machine, so its outgoing list is kept empty; initial transitions are found by
                // scanning Transitions instead.
                if (t.SourceNode != State.DefaultState) {
                    t.SourceNode.OutgoingTransitions.Remove(t);
                }
                t.DestinationNode.IncomingTransitions.Remove(t);
            }
            foreach (Transition t in e.NewItems) {
                if (t.SourceNode != State.DefaultState) {
                    t.SourceNode.OutgoingTransitions.Add(t);
                }
                t.DestinationNode.IncomingTransitions.Add(t);
            }
        }

        /// <summary>
        /// Only State items are linked, so a TransitionJunction in the list has no parent and
        /// raises nothing; unlinking on removal stops a removed state from relaying events through
        /// this machine.
        /// </summary>
        private void states_CollectionChanged(object sender, CollectionChangedEventArgs<Node> e) {
            foreach (Node n in e.OldItems) {
                if (n is State) {
                    State s = (State)n;
                    s.EventTriggered -= s_EventTriggered;
                    s.ParentStateMachine = null;
                }
            }

            foreach (Node n in e.NewItems) {
                if (n is State) {
                    State s = (State)n;
                    s.EventTriggered += s_EventTriggered;
                    s.ParentStateMachine = this;
                }
            }
        }

        /// <summary>
        /// The raising state stays the sender, so the outermost listener still sees which state
        /// raised the event.
        /// </summary>
        private void s_EventTriggered(object sender, TriggerEventArgs args) {
            // Propagate events fired from inner state machines to parent machines
            OnEventTriggered(sender, args);
        }

        /// <summary>
        /// Depth-first, first-match search by name. The machine's own name is tested first, then
        /// each child in list order, descending into nested machines before moving on. Junctions
        /// are never returned, and with duplicate names the one met first wins; null means no match
        /// anywhere below.
        /// </summary>
        public State FindState(string name) {
            if (Name == name) return this;
            foreach (Node n in states) {
                if (n is StateMachine) {
                    State s = (n as StateMachine).FindState(name);
                    if (s != null) return s;
                }
                else if (n is State && n.Name == name) {
                    return n as State;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Groups independent top-level machines that run side by side; events raised by any member are
    /// funnelled into QueueEvent.
    /// </summary>
    public class ParallelStateMachine : State {
        public ObservableCollection<StateMachine> StateMachines {
            get { return stateMachines; }
        }

        protected ObservableCollection<StateMachine> stateMachines = new ObservableCollection<StateMachine>();

        public ParallelStateMachine() {
            stateMachines.CollectionChanged += stateMachines_CollectionChanged;
        }

        /// <summary>
        /// Members are wired for event forwarding only. Their ParentStateMachine is left null,
        /// which is what ends the parent-chain walks in InitMachine and ChangeState at the
        /// top-level machine.
        /// </summary>
        private void stateMachines_CollectionChanged(object sender, CollectionChangedEventArgs<StateMachine> e) {
            foreach (StateMachine sm in e.OldItems) {
                sm.EventTriggered -= s_EventTriggered;
                sm.ParentStateMachine = null;
            }
            foreach (StateMachine sm in e.NewItems) {
                sm.EventTriggered += s_EventTriggered;
                sm.ParentStateMachine = null;
            }
        }

        private void s_EventTriggered(object sender, TriggerEventArgs args) {
            // Bubble events fired from inner state machines and propagate
            // them to the executor for the parallel state machines
            QueueEvent(args);
        }

        /// <summary>
        /// Searches members in list order and returns the first hit; unlike StateMachine.FindState
        /// it never tests this object's own name.
        /// </summary>
        public State FindState(string name) {
            foreach (StateMachine sm in stateMachines) {
                State s = sm.FindState(name);
                if (s != null) return s;
            }
            return null;
        }
    }

    /// <summary>
    /// A leaf state, and the base of every machine type, carrying entry, during and exit action
    /// lists, per-event actions and an event that lets the containing machine relay what it raises.
    /// </summary>
    public class State : Node {
        /// <summary>
        /// Shared sentinel used as the SourceNode of a machine's initial transitions; it is
        /// compared by reference, so a separate state named DEFAULT does not act as one.
        /// </summary>
        public static State DefaultState {
            get { return defaultState; }
        }

        #region Properties

        private StateMachine parentStateMachine;
        public StateMachine ParentStateMachine {
            get { return parentStateMachine; }
            set { parentStateMachine = value; }
        }

        /// <summary>
        /// Flipped by ChangeState as states are left and entered; on the executor, Start and Stop
        /// use it to gate Step.
        /// </summary>
        private bool isActive;
        public bool IsActive {
            get { return isActive; }
            set { isActive = value; }
        }

        public List<Action> EntryActions {
            get { return entryActions; }
        }

        public List<Action> DuringActions {
            get { return duringActions; }
        }

        public List<Action> ExitActions {
            get { return exitActions; }
        }

        /// <summary>
        /// Keys are TriggerEvent objects, which do not override equality, so dictionary lookups go
        /// by reference; StepMachine instead scans every entry and also matches by name.
        /// </summary>
        public Dictionary<TriggerEvent, Action> EventActions {
            get { return eventActions; }
        }

        #endregion Properties

        /// <summary>
        /// Builds a fresh name-matched key on each call, so adding the same name twice creates two
        /// distinct keys rather than throwing, and both actions run when that event arrives.
        /// </summary>
        public void AddEventAction(string triggerEventName, Action action) {
            TriggerEvent te = new TriggerEvent(triggerEventName);
            te.UseNameEquality = true;

            eventActions.Add(te, action);
        }

        /// <summary>
        /// Base behaviour raises EventTriggered rather than storing anything; the executor
        /// overrides this overload to enqueue instead, and the chain of parent machines relays the
        /// raise up to it.
        /// </summary>
        public virtual void QueueEvent(TriggerEventArgs triggerEventArgs) {
            OnEventTriggered(this, triggerEventArgs);
        }

        /// <summary>
        /// Wraps the event with a null first argument and raises it directly; the executor does not
        /// override this overload.
        /// </summary>
        public virtual void QueueEvent(TriggerEvent triggerEvent) {
            TriggerEventArgs args = new TriggerEventArgs(null, triggerEvent);
            OnEventTriggered(this, args);
        }

        public event TriggerEventHandler EventTriggered;

        /// <summary>
        /// Raises with the given sender rather than this, which is how forwarding machines keep the
        /// raising state as sender.
        /// </summary>
        public virtual void OnEventTriggered(object sender, TriggerEventArgs args) {
            if (EventTriggered != null) {
                EventTriggered(sender, args);
            }
        }

        public event EventHandler Entered;

        /// <summary>
        /// Raised by ChangeState after the state's entry actions, once for each state newly entered
        /// along the path.
        /// </summary>
        public void OnEntered() {
            if (Entered != null) {
                Entered(this, EventArgs.Empty);
            }
        }

        protected List<Action> entryActions = new List<Action>();
        protected List<Action> duringActions = new List<Action>();
        protected List<Action> exitActions = new List<Action>();
        protected Dictionary<TriggerEvent, Action> eventActions = new Dictionary<TriggerEvent, Action>();

        public State() {
        }

        public State(string name) : this() {
            this.name = name;
        }

        /// <summary>
        /// Created once by the static initializer through the name constructor, so its Name reads
        /// DEFAULT.
        /// </summary>
        private static State defaultState = new State("DEFAULT");
    }

    /// <summary>
    /// A directed edge between nodes, guarded by trigger events and an optional condition and
    /// carrying actions run while it is traversed. With no events it matches any event; with a null
    /// Condition it always passes.
    /// </summary>
    public class Transition {
        #region Properties

        public List<TriggerEvent> Events {
            get { return events; }
            set { events = value; }
        }

        private Condition condition;
        public Condition Condition {
            get { return condition; }
            set { condition = value; }
        }

        private Node sourceNode;
        public Node SourceNode {
            get { return sourceNode; }
            set { sourceNode = value; }
        }

        private Node destinationNode;
        public Node DestinationNode {
            get { return destinationNode; }
            set { destinationNode = value; }
        }

        public List<Action> ConditionActions {
            get { return conditionActions; }
        }

        public List<Action> TransitionActions {
            get { return transitionActions; }
            set { transitionActions = value; }
        }

        #endregion Properties

        /// <summary>
        /// Events may be replaced through the setter, even with null; StepMachine and the preview
        /// checks treat null like an empty list.
        /// </summary>
        private List<TriggerEvent> events = new List<TriggerEvent>();
        private List<Action> conditionActions = new List<Action>();
        private List<Action> transitionActions = new List<Action>();

        public Transition() {
        }

        /// <summary>
        /// Field initializers still run here, so the lists are created even though this constructor
        /// does not chain to the default one.
        /// </summary>
        public Transition(Node srcNode, Node destNode) {
            SourceNode = srcNode;
            DestinationNode = destNode;
        }

        public Transition(Node srcNode, Node destNode, TriggerEvent te) : this() {
            SourceNode = srcNode;
            DestinationNode = destNode;
            if (te != null) events.Add(te);
        }

        /// <summary>
        /// Marks the event for name equality, so any incoming event with the same name matches
        /// regardless of its own flag.
        /// </summary>
        public Transition(Node srcNode, Node destNode, string triggerEventName) : this() {
            SourceNode = srcNode;
            DestinationNode = destNode;
            TriggerEvent te = new TriggerEvent(triggerEventName);
            te.UseNameEquality = true;
            events.Add(te);
        }

        public void AddEvent(string triggerEventName) {
            TriggerEvent te = new TriggerEvent(triggerEventName);
            te.UseNameEquality = true;
            events.Add(te);
        }

        /// <summary>
        /// Tries reference identity first through List.Contains, since TriggerEvent has no equality
        /// override, then compares names when either side opts into name equality. For example, a
        /// transition made with the string go matches a new TriggerEvent named go whose own flag is
        /// false, but two distinct unflagged events both named go do not match.
        /// </summary>
        public bool IsMatch(TriggerEvent te) {
            if (events.Contains(te)) return true;
            foreach (TriggerEvent ev in events) {
                if (te.UseNameEquality || ev.UseNameEquality) {
                    if (ev.Name == te.Name) {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Base of anything a transition can connect; the two lists are filled by the owning machine's
    /// transition collection handler, not by the Transition itself.
    /// </summary>
    public class Node {
        protected string name;

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public List<Transition> IncomingTransitions {
            get { return incomingTransitions; }
        }

        public List<Transition> OutgoingTransitions {
            get { return outgoingTransitions; }
        }

        private List<Transition> incomingTransitions = new List<Transition>();
        private List<Transition> outgoingTransitions = new List<Transition>();

        public Node() {
        }
    }

    /// <summary>
    /// Pseudo-node where TraverseTransition picks the next outgoing transition by condition instead
    /// of stopping.
    /// </summary>
    public class TransitionJunction : Node {
    }

    public class HistoryJunction {
    }

    #endregion StateMachine classes

    #region Conditions

    /// <summary>
    /// The base condition evaluates to false, so a transition given a plain Condition instance
    /// never fires; subclasses override Evaluate.
    /// </summary>
    public class Condition {
        /// <summary>
        /// Evaluates a condition in a given environment
        /// </summary>
        /// <param name="environment">the environment</param>
        /// <returns>true if condition is satified, false otherwise</returns>
        public virtual bool Evaluate(StateMachineEnvironment environment) {
            return false;
        }
    }

    public class AlwaysCondition : Condition {
        public override bool Evaluate(StateMachineEnvironment environment) {
            return true;
        }
    }

    public class BooleanCondition : Condition {
        private BooleanConditionOperator booleanOperator;

        public BooleanConditionOperator BooleanOperator {
            get { return booleanOperator; }
            set { booleanOperator = value; }
        }

        public List<Condition> Expressions {
            get { return expressions; }
        }

        /// <summary>
        /// An empty list yields false for both operators. AND starts from true and returns at the
        /// first false; any other operator is treated as OR, starting from false and returning at
        /// the first true, so later expressions are not evaluated. For example, AND over true,
        /// false, true evaluates only the first two.
        /// </summary>
        public override bool Evaluate(StateMachineEnvironment environment) {
            if (expressions.Count == 0) return false;
            bool result = (booleanOperator == BooleanConditionOperator.AND);
            foreach (Condition expr in expressions) {
                if (booleanOperator == BooleanConditionOperator.AND) {
                    result &= expr.Evaluate(environment);
                    if (!result) return false;
                }
                else {
                    result |= expr.Evaluate(environment);
                    if (result) return true;
                }
            }
            return result;
        }

        private List<Condition> expressions = new List<Condition>();

        public BooleanCondition(BooleanConditionOperator booleanOperator) {
            this.booleanOperator = booleanOperator;
        }
    }

    /// <summary>
    /// Ignores the environment and defers entirely to the handler, which must be set before
    /// evaluation.
    /// </summary>
    public class DelegateCondition : Condition {
        private DelegateConditionHandler handler;

        public DelegateConditionHandler Handler {
            get { return handler; }
            set { handler = value; }
        }

        public DelegateCondition() {
        }

        public DelegateCondition(DelegateConditionHandler h) : this() {
            handler = h;
        }

        public override bool Evaluate(StateMachineEnvironment environment) {
            return handler();
        }
    }

    public class InputValueCondition : Condition {
        private InputOutput input;
        public InputOutput Input {
            get { return input; }
            set { input = value; }
        }

        public override bool Evaluate(StateMachineEnvironment environment) {
            return false;
        }
    }

    #endregion Conditions

    #region MachineObjects

    /// <summary>
    /// Identifies an event either by object identity or, when UseNameEquality is set on either side
    /// of a comparison, by Name; Triggered lets listeners observe the event object itself.
    /// </summary>
    public class TriggerEvent {
        #region Properties

        private String name;
        public String Name {
            get { return name; }
            set { name = value; }
        }


        private bool useNameEquality;
        public bool UseNameEquality {
            get { return useNameEquality; }
            set { useNameEquality = value; }
        }

        #endregion Properties

        public TriggerEvent(String name) : this() {
            this.name = name;
        }

        public TriggerEvent() {
        }

        public override string ToString() {
            return "Trigger event - " + name;
        }

        public event TriggerEventHandler Triggered;

        /// <summary>
        /// The given state is passed both as the handler's sender and inside the args.
        /// </summary>
        public void OnTriggered(State sender) {
            if (Triggered != null) {
                Triggered(sender, new TriggerEventArgs(sender, this));
            }
        }
    }

    /// <summary>
    /// Exposes named properties that read and write either a public CLR property of the same name
    /// on the runtime type or, failing that, a value stored on the property object itself.
    /// </summary>
    public class MachineObject {
        protected string name;

        public string Name {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Built lazily on the first GetValue or SetValue and not rebuilt here afterwards, so
        /// properties registered after that first call use CurrentValue even if a matching CLR
        /// property exists.
        /// </summary>
        protected Dictionary<MachineObjectProperty, PropertyInfo> propertyInfos = null;
        protected Dictionary<string, MachineObjectProperty> properties = new Dictionary<string, MachineObjectProperty>();

        public MachineObject() {
        }

        public Dictionary<string, MachineObjectProperty> Properties {
            get {
                return properties;
            }
        }

        /// <summary>
        /// Looks each registered property up by name on the runtime type; names with no public
        /// match are skipped and fall back to CurrentValue.
        /// </summary>
        protected void BuildPropertyInfos() {
            if (propertyInfos == null) {
                propertyInfos = new Dictionary<MachineObjectProperty, PropertyInfo>();
                foreach (MachineObjectProperty p in properties.Values) {
                    PropertyInfo pi = this.GetType().GetProperty(p.Name);
                    if (pi != null) propertyInfos.Add(p, pi);
                }
            }
        }

        /// <summary>
        /// The property must be one of the registered objects: ContainsValue checks by reference
        /// across all values, and anything else throws ArgumentException.
        /// </summary>
        public virtual void SetValue(MachineObjectProperty property, object value) {
            if (properties.ContainsValue(property)) {
                BuildPropertyInfos();
                if (propertyInfos.ContainsKey(property)) {
                    propertyInfos[property].SetValue(this, value, null);
                }
                else {
                    property.CurrentValue = value;
                }
            } else {
                throw new ArgumentException(String.Format("Property {0} does not exist in this machine object", property.Name));
            }
        }

        /// <summary>
        /// Mirrors SetValue: the reflected property when one was found, otherwise the property's
        /// own stored value.
        /// </summary>
        public virtual object GetValue(MachineObjectProperty property) {
            if (properties.ContainsValue(property)) {
                BuildPropertyInfos();
                if (propertyInfos.ContainsKey(property)) {
                    return propertyInfos[property].GetValue(this, null);
                }
                else {
                    return property.CurrentValue;
                }
            }
            throw new ArgumentException(String.Format("Property {0} does not exist in this machine object", property.Name));
        }

        /// <summary>
        /// Unknown names throw KeyNotFoundException from the dictionary before GetValue or SetValue
        /// is reached.
        /// </summary>
        public object this[String propertyName] {
            get {
                return GetValue(properties[propertyName]);
            }
            set {
                SetValue(properties[propertyName], value);
            }
        }
    }

    /// <summary>
    /// Name must equal a CLR property name for reflection to be used; CurrentValue is the storage
    /// only when no such property was found.
    /// </summary>
    public class MachineObjectProperty {
        protected string name;
        private object currentValue;

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public object CurrentValue {
            get { return currentValue; }
            set { currentValue = value; }
        }
    }

    #endregion MachineObjects

    #region Actions

    /// <summary>
    /// The base action does nothing; subclasses override the one-argument Do, while the executor
    /// always calls the two-argument form, which chooses the environment to run in.
    /// </summary>
    public class Action {
        protected StateMachineEnvironment targetEnvironment;
        protected string name;
        public StateMachineEnvironment TargetEnvironment {
            get { return targetEnvironment; }
            set { targetEnvironment = value; }
        }
        
        public virtual string Name {
            get { return name; }
            set { name = value; }
        }

        public virtual void Do(StateMachineEnvironment environment) {
        }

        /// <summary>
        /// Runs in the executing environment when no target is set or the target is that
        /// environment. Otherwise it runs only if the target is in the executor's list, and does
        /// nothing if it is not.
        /// </summary>
        public void Do(StateMachineEnvironment environment, List<StateMachineEnvironment> environments) {
            if ((targetEnvironment == null) || (targetEnvironment == environment)) {
                /* Either there is no specified target (traditional use model) or the specified target environment is the same as the
                 * executing environment. Either way, fire event to itself. */
                Do(environment);
            }
            else {
                // There is a specified target and it was not the requestor. Identify the target and us it.
                if (environments.Contains(targetEnvironment)) {
                    Do(targetEnvironment);
                }
            }
        }
    }

    /// <summary>
    /// Raises an event through the environment, either by name alone or as an event object with an
    /// optional target state.
    /// </summary>
    public class TriggerEventAction : Action {
        private State target;
        private TriggerEvent triggerEvent;
        private string triggerEventName;

        public State Target {
            get { return target; }
            set { target = value; }
        }

        public TriggerEvent TriggerEvent {
            get { return triggerEvent; }
            set { triggerEvent = value; }
        }

        public string TriggerEventname {
            get { return triggerEventName; }
            set { triggerEventName = value; }
        }

        /// <summary>
        /// The name path is taken only when a name was given and no event object exists; any other
        /// combination, including both null, goes to the target-and-event overload.
        /// </summary>
        public override void Do(StateMachineEnvironment environment) {
            if (triggerEventName != null && triggerEvent == null) {
                environment.AppendEvent(triggerEventName);
            }
            else {
                environment.AppendEvent(target, triggerEvent);
            }
        }

        public TriggerEventAction(string eventName) {
            target = null;
            triggerEventName = eventName;
            triggerEvent = null;
        }

        public TriggerEventAction(TriggerEvent te) {
            target = null;
            triggerEvent = te;
            triggerEventName = null;
        }

        public TriggerEventAction(State target, TriggerEvent te) {
            this.target = target;
            this.triggerEvent = te;
            this.triggerEventName = null;
        }

        /// <summary>
        /// Among these constructors, only this one sets Name.
        /// </summary>
        public TriggerEventAction(string name, State target, TriggerEvent te) {
            this.name = name;
            this.target = target;
            this.triggerEvent = te;
            this.triggerEventName = null;
        }
    }

    public class LogEventAction : Action {
        private string message;

        public string Message {
            get { return message; }
            set { message = value; }
        }

        public LogEventAction(string msg) {
            message = msg;
        }

        /// <summary>
        /// Writes its fixed message and ignores the environment.
        /// </summary>
        public override void Do(StateMachineEnvironment environment) {
            Logger.Log.Append(message);
        }
    }

    /// <summary>
    /// Invokes a plain EventHandler with a preset sender and empty args; a null handler makes Do a
    /// no-op.
    /// </summary>
    public class EventAction : Action {
        private EventHandler handler;
        private object sender;

        public EventHandler Handler {
            get { return handler; }
            set { handler = value; }
        }

        public object Sender {
            get { return sender; }
            set { sender = value; }
        }

        public override void Do(StateMachineEnvironment environment) {
            if (handler != null) {
                handler(sender, EventArgs.Empty);
            }
        }

        public EventAction(object sender, EventHandler handler) {
            this.sender = sender;
            this.handler = handler;
        }

        public EventAction() : this(null, null) { }
    }

    public class DelegateAction : Action {
        private DelegateActionHandler handler;

        public DelegateActionHandler Handler {
            get { return handler; }
            set { handler = value; }
        }

        public DelegateAction(string name, DelegateActionHandler h) {
            this.name = name;
            handler = h;
        }

        public DelegateAction(DelegateActionHandler h) : this(null, h) { }

        public DelegateAction() {}

        /// <summary>
        /// Passes the executing or targeted environment to the handler, which must be set before
        /// Do.
        /// </summary>
        public override void Do(StateMachineEnvironment environment) {
            handler(environment);
        }
    }

    public class AsyncDelegateAction : Action {
        private AsyncDelegateActionHandler handler;

        public AsyncDelegateActionHandler Handler {
            get { return handler; }
            set { handler = value; }
        }

        public AsyncDelegateAction(AsyncDelegateActionHandler h) {
            handler = h;
        }

        public AsyncDelegateAction() {}

        /// <summary>
        /// Requires an AsynchronousEnvironment at run time and throws ArgumentException otherwise,
        /// so this action only works where that environment type is in use.
        /// </summary>
        public override void Do(StateMachineEnvironment environment) {
            if (!(environment is AsynchronousEnvironment)) {
                throw new ArgumentException("Environment must be asynchronous for asynchronous delegate actions");
            }
            handler(environment as AsynchronousEnvironment);
        }
    }

    #endregion Actions

    #region Inputs and Outputs

    /// <summary>
    /// A named value slot whose Direction gates access: Write needs WriteOnly or ReadWrite, Read
    /// needs ReadOnly or ReadWrite, and the other cases throw NotSupportedException.
    /// </summary>
    public class InputOutput {
        #region Properties

        protected InputOutputDirection direction;
        public InputOutputDirection Direction {
            get { return direction; }
            set { direction = value; }
        }

        protected object currentValue;
        protected string name;

        public string Name {
            get { return name; }
            set { name = value; }
        }

        #endregion Properties

        public virtual void Write(object value) {
            if (direction == InputOutputDirection.WriteOnly ||
                direction == InputOutputDirection.ReadWrite) {
                currentValue = value;
            } else {
                throw new NotSupportedException(string.Format("IO {0} cannot be written", name));
            }
        }

        public virtual object Read() {
            if (direction == InputOutputDirection.ReadOnly ||
                direction == InputOutputDirection.ReadWrite) {
                return currentValue;
            } else {
                throw new NotSupportedException(string.Format("IO {0} cannot be read", name));
            }
        }
    }

    /// <summary>
    /// Typed view over the untyped slot. The cast in the getter throws if the stored value is of
    /// another type, and for a value-type T also while nothing has been written yet.
    /// </summary>
    public class InputOutput<T> : InputOutput {
        public virtual T Value {
            get { return (T)Read(); }
            set { Write(value); }
        }
    }

    #endregion Inputs and Outputs

    #region Executors
    /// <summary>
    /// Drives a set of parallel top-level machines. It wires environments so their events reach
    /// QueueEvent, enters each machine on Start, advances all of them on each Step, and records the
    /// active leaf state of each top-level machine in CurrentActiveStates.
    /// </summary>
    public class StateMachineExecutor : ParallelStateMachine {
        private enum StateOperations { Entering, Leaving, Running, Traversing }
        private enum ActionType { Event, Transition, Entry, Exit, During }

        #region Environments

        /// <summary>
        /// The executing environment, handed to every action and condition; additional ones from
        /// AddEnvironment also raise events and can be named as action targets.
        /// </summary>
        protected StateMachineEnvironment environment;

        public StateMachineEnvironment Environment {
            get { return environment; }
            // Moves both subscriptions from the old environment to the new one so a replaced
            // environment stops feeding events; assigning the same instance again changes nothing.
            set {
                if (environment != value) {
                    if (environment != null) {
                        environment.EventTriggered -= environment_EventTriggered;
                        environment.UnhandledEnvironmentException -= environment_UnhandledEnvironmentException;
                    }
                    environment = value;
                    if (environment != null) {
                        environment.EventTriggered += environment_EventTriggered;
                        environment.UnhandledEnvironmentException += environment_UnhandledEnvironmentException;
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the list used for action targeting and subscribes the same handlers; adding one
        /// environment twice subscribes twice and so queues each of its events twice.
        /// </summary>
        public virtual void AddEnvironment(StateMachineEnvironment env) {
            environments.Add(env);
            env.EventTriggered += environment_EventTriggered;
            env.UnhandledEnvironmentException += environment_UnhandledEnvironmentException;
        }

        public virtual void RemoveEnvironment(StateMachineEnvironment env) {
            environments.Remove(env);
            env.EventTriggered -= environment_EventTriggered;
            env.UnhandledEnvironmentException -= environment_UnhandledEnvironmentException;
        }

        protected virtual void environment_UnhandledEnvironmentException(object sender, UnhandledEnvironmentExceptionArgs args) {
            QueueEvent(new UnhandledExceptionEvent());
        }

        /// <summary>
        /// Stamps the raising environment onto the args before queuing, so later processing can
        /// tell which environment produced the event.
        /// </summary>
        private void environment_EventTriggered(object sender, TriggerEventArgs args) {
            args.SourceEnvironment = sender as StateMachineEnvironment;
            QueueEvent(args);
        }
        #endregion Environments

        #region Events

        /// <summary>
        /// Filled by QueueEvent; Step takes its event as an argument and does not read this queue
        /// itself.
        /// </summary>
        protected Queue<TriggerEventArgs> eventQueue = new Queue<TriggerEventArgs>();
        protected List<StateMachineEnvironment> environments = new List<StateMachineEnvironment>();
        /// <summary>
        /// One entry per top-level machine, mapping it to its active leaf state, or to null before
        /// entry and after Stop. Writes are made under a lock on the dictionary itself, so readers
        /// should lock the same object.
        /// </summary>
        protected Dictionary<StateMachine, State> currentActiveStates = new Dictionary<StateMachine, State>();

        public Dictionary<StateMachine, State> CurrentActiveStates {
            get { return currentActiveStates; }
        }

        #endregion Events

        #region Start and Stop

        /// <summary>
        /// Every top-level machine is first added with a null state, so all keys exist before any
        /// entry actions run. Dictionary.Add throws if Start runs again on the same executor,
        /// because Stop only nulls the entries.
        /// </summary>
        public virtual void Start() {
            foreach (StateMachine sm in stateMachines) {
                currentActiveStates.Add(sm, null);
            }
            IsActive = true;
            foreach (StateMachine sm in stateMachines) {
                lock (currentActiveStates) {
                    currentActiveStates[sm] = InitMachine(sm);
                }
            }
            OnStepDone();
        }

        /// <summary>
        /// Clears each machine's recorded state to null but leaves CurrentState links and the
        /// IsActive flags of inner states as they were; no exit actions run.
        /// </summary>
        public virtual void Stop() {
            IsActive = false;
            foreach (StateMachine sm in stateMachines) {
                lock (currentActiveStates) {
                    currentActiveStates[sm] = null;
                }
            }
            OnStepDone();
        }

        /// <summary>
        /// Enters a machine through its first DefaultState transition in list order and returns the
        /// leaf reached, or null if there is none. A nested machine destination is entered
        /// recursively. For a leaf, it walks up the parents, pointing each CurrentState at the
        /// child on the path, then runs entry actions outermost first and the leaf's last. For
        /// example, R defaulting to machine S, which defaults to A, gives R.CurrentState=S and
        /// S.CurrentState=A, with entry actions run for R, S, then A. Transition actions on these
        /// default transitions do not run.
        /// </summary>
        private State InitMachine(StateMachine machine) {
            foreach (Transition t in machine.Transitions) {
                if (t.SourceNode == State.DefaultState) {
                    State st;
                    st = t.DestinationNode as State;
                    if (st is StateMachine) {
                        return InitMachine(st as StateMachine);
                    }
                    else {
                        // Find state machine chain
                        List<StateMachine> msl = new List<StateMachine>();
                        StateMachine nm = st.ParentStateMachine;
                        State cs = st;
                        while (nm != null) {
                            nm.CurrentState = cs;
                            // Inserting at the front leaves msl ordered with the outermost machine
                            // first.
                            msl.Insert(0, nm);
                            cs = nm;
                            nm = nm.ParentStateMachine;
                        }
                        // Perform all state machine entry actions
                        foreach (StateMachine nsm in msl) {
                            foreach (Action a in nsm.EntryActions) {
                                a.Do(environment, environments);
                                Trace(machine, StateOperations.Entering, nsm, a, ActionType.Entry);
                            }
                        }
                        // Perform all machine state entry actions
                        foreach (Action a in st.EntryActions) {
                            a.Do(environment, environments);
                            Trace(machine, StateOperations.Entering, st, a, ActionType.Entry);
                        }
                        return st;
                    }
                }
            }
            return null;
        }

        protected void OnStepDone() {
            if (StepDone != null) {
                StepDone(this, EventArgs.Empty);
            }
        }

        public event EventHandler StepDone;

        #endregion Start and Stop

        #region Step

        /// <summary>
        /// Returns at once while the executor is inactive. Each top-level machine steps
        /// independently with the same event; a null result means no transition fired, so the
        /// recorded state is kept. StepDone is raised after every active step, whether or not
        /// anything changed.
        /// </summary>
        public void Step(TriggerEventArgs e) {
            if (!IsActive) return;
            foreach (StateMachine machine in stateMachines) {
                State newState = StepMachine(machine, e);
                if (newState != null) {
                    lock (currentActiveStates) {
                        currentActiveStates[machine] = newState;
                    }
                }
            }
            OnStepDone();
        }

        private void Trace(StateMachine root, StateOperations operation, State state, Action action, ActionType actionType) {
        }

        private void Trace(StateMachine root, StateOperations operation, Transition transition, Action action, ActionType actionType) {
        }

        /// <summary>
        /// Handles one event for one machine level. The active nested machine gets the event first,
        /// and if it changes state this level does nothing more, not even its event actions.
        /// Otherwise, matching event actions of the machine and of its leaf current state run. Then
        /// the current state's outgoing transitions are tried in list order, and the first that
        /// matches, passes its condition and reaches a state wins. Returns the new leaf state or
        /// null.
        /// </summary>
        private State StepMachine(StateMachine machine, TriggerEventArgs e) {
            State state = machine.CurrentState;
            if (state is StateMachine) {
                State s = StepMachine(state as StateMachine, e);
                if (s != null) {
                    return s;
                }
            }

            // Machine-level event actions run only for events with no State or with this machine
            // as State; an event aimed at the current state skips them.
            if (e.State == null || e.State == machine) { // This event is for this state machine
                // Check for Event Actions for this machine
                foreach (KeyValuePair<TriggerEvent, Action> entry in machine.EventActions) {
                    TriggerEvent te = entry.Key;
                    // Same matching as Transition.IsMatch: the identical object, or equal names
                    // when either side opts into name equality.
                    if (te == e.TriggerEvent ||
                        ((e.TriggerEvent.UseNameEquality || te.UseNameEquality) && te.Name == e.TriggerEvent.Name)) {
                        entry.Value.Do(environment, environments);
                        Trace(machine, StateOperations.Running, machine, entry.Value, ActionType.Event);
                    }
                }
            }
            if (e.State == null || e.State == machine || e.State == state) { // This event is for this state or state machine
                // State-level event actions apply only to leaf states; a nested machine's own
                // event actions were already handled by the recursive call.
                if (!(state is StateMachine)) {
                    // Check for Event Actions for this state
                    foreach (KeyValuePair<TriggerEvent, Action> entry in state.EventActions) {
                        TriggerEvent te = entry.Key;
                        if (te == e.TriggerEvent ||
                            ((e.TriggerEvent.UseNameEquality || te.UseNameEquality) && te.Name == e.TriggerEvent.Name)) {
                            entry.Value.Do(environment, environments);
                            Trace(machine, StateOperations.Running, state, entry.Value, ActionType.Event);
                        }
                    }
                }
                // Check transitions
                foreach (Transition transition in state.OutgoingTransitions) {
                    // A transition with no events fires on any event, subject to its condition.
                    if (transition.Events == null ||
                        transition.Events.Count == 0 || transition.IsMatch(e.TriggerEvent)) {
                        if (transition.Condition == null || transition.Condition.Evaluate(environment)) {
                            State s = TraverseTransition(machine, transition);
                            // A null traversal result, such as a junction with no viable branch,
                            // falls through to the next transition; its transition actions have
                            // already run by then.
                            if (s != null) {
                                s = ChangeState(machine, state, s);
                                return s;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Completes a transition. It resolves a machine destination down its default transitions
        /// to a leaf, builds root-first ancestor paths for source and destination, and finds the
        /// deepest shared entry. It then exits from the source leaf upward and enters downward to
        /// the destination leaf. Throws ArgumentException when a machine has no default transition
        /// or no shared ancestor is found.
        /// </summary>
        private State ChangeState(StateMachine rootMachine, State srcState, State state) {

            // A state machine cannot be a destination
            State s = state;
            // Each default transition resolved here also runs its transition actions via
            // TraverseTransition, and junctions along it may redirect the path.
            while (s is StateMachine) {
                bool fnd = false;
                foreach (Transition t in (s as StateMachine).Transitions) {
                    if (t.SourceNode == State.DefaultState) {
                        s = TraverseTransition(rootMachine, t);
                        if (s == null) break;
                        fnd = true;
                        break;
                    }
                }
                if (!fnd) {
                    throw new ArgumentException(string.Format("No reachable state found in state machine {0}", s.Name));
                }
            }

            List<State> src = new List<State>();
            List<State> dst = new List<State>();

            src.Add(srcState);
            dst.Add(s);

            // Parents are prepended, so src and dst are ordered root first with the leaf last;
            // top-level machines have a null parent, which ends the walk.
            StateMachine ms = srcState.ParentStateMachine;
            while (ms != null) {
                src.Insert(0, ms);
                ms = ms.ParentStateMachine;
            }
            ms = s.ParentStateMachine;
            while (ms != null) {
                dst.Insert(0, ms);
                ms = ms.ParentStateMachine;
            }

            // c ends as the index of the deepest common entry. For a self transition, it is the
            // machine just above the state, so the state itself is exited and re-entered.
            // Otherwise, the scan stops at the first differing index and steps back one. For
            // example, src R,A and dst R,B differ at index 1, giving c=0, so A is exited and B
            // entered.
            int c = 0;
            if (srcState == state) {
                c = src.Count - 2;
            }
            else {
                while (!(c >= src.Count) && !(c >= dst.Count)) {
                    if (src[c] != dst[c]) {
                        c--;
                        break;
                    }
                    c++;
                }
                // Running off the end of either path without finding a difference, as when one
                // path contains the other, throws.
                if ((c >= src.Count) || (c >= dst.Count)) {
                    throw new ArgumentException(string.Format("Could not find common state machine for state {0} and state {1}", srcState.Name, s.Name));
                }
            }
            // Perform all necessary exit and entry actions
            // Walk down the srcTree and perform all exit actions at each state
            for (int i = src.Count - 1; i > c; i--) {
                State x = src[i];
                foreach (Action a in x.ExitActions) {
                    a.Do(environment, environments);
                    Trace(rootMachine, StateOperations.Leaving, x, a, ActionType.Exit);
                }
                // Marked inactive only after its exit actions have run.
                x.IsActive = false;
            }
            // Walk up the dstTree and perform all entry actions at each state
            for (int i = c + 1; i < dst.Count; i++) {
                State x = dst[i];
                // The active flag and the parent's CurrentState are set before entry actions, so
                // those actions and Entered handlers already see the new state as current.
                x.IsActive = true;
                x.ParentStateMachine.CurrentState = x;
                foreach (Action a in x.EntryActions) {
                    a.Do(environment, environments);
                    Trace(rootMachine, StateOperations.Entering, x, a, ActionType.Entry);
                }
                x.OnEntered();
            }

            return s;
        }

        /// <summary>
        /// Runs the transition's actions, then resolves junctions. The first outgoing transition
        /// whose condition is true is followed recursively; conditionless ones serve as the
        /// fallback, with the last such in list order winning. Returns null for a junction with no
        /// outgoing transitions or no usable branch, and for any destination that is neither a
        /// junction nor a State.
        /// </summary>
        private State TraverseTransition(StateMachine rootMachine, Transition t) {
            Node n = t.DestinationNode;
            foreach (Action a in t.TransitionActions) {
                a.Do(environment, environments);
                Trace(rootMachine, StateOperations.Traversing, t, a, ActionType.Transition);
            }
            if (n is TransitionJunction) {
                if (n.OutgoingTransitions == null || n.OutgoingTransitions.Count == 0) return null;
                Transition def = null;
                foreach (Transition ot in n.OutgoingTransitions) {
                    if (ot.Condition != null && ot.Condition.Evaluate(environment)) {
                        return TraverseTransition(rootMachine, ot);
                    }
                    else if (ot.Condition == null) {
                        def = ot;
                    }
                }
                if (def != null) { // Run default transition if off-ramp condition failed
                    return TraverseTransition(rootMachine, def);
                }
                else {
                    return null;
                }
            }
            return n as State;
        }

        /// <summary>
        /// Overrides only the args overload, so events bubbling from member machines and
        /// environments are stored here instead of being raised further.
        /// </summary>
        public override void QueueEvent(TriggerEventArgs triggerEventArgs) {
            eventQueue.Enqueue(triggerEventArgs);
        }

        public StateMachineExecutor() {
        }

        /// <summary>
        /// Dry run of the transition test used by Step. It returns true if the current state, or
        /// recursively the active state of a nested machine, has a transition matching the event
        /// whose condition passes. It evaluates conditions, so DelegateCondition handlers run, but
        /// it ignores event targets, event actions, and whether a junction leads anywhere.
        /// </summary>
        private bool TestTriggerEvent(State state, TriggerEvent triggerEvent) {
            foreach (Transition t in state.OutgoingTransitions) {
                if (t.Events == null || t.Events.Count == 0 ||
                    t.IsMatch(triggerEvent)) {
                    if (t.Condition == null || t.Condition.Evaluate(environment)) {
                        return true;
                    }
                }
            }
            if (state is StateMachine) {
                if (TestTriggerEvent((state as StateMachine).CurrentState, triggerEvent)) return true;
            }
            return false;
        }

        /// <summary>
        /// Same walk as TestTriggerEvent without evaluating conditions, so a guarded transition
        /// still counts.
        /// </summary>
        private bool TestTriggerEventWithoutCondition(State state, TriggerEvent triggerEvent) {
            foreach (Transition t in state.OutgoingTransitions) {
                if (t.Events == null || t.Events.Count == 0 ||
                    t.IsMatch(triggerEvent)) {
                    return true;
                }
            }
            if (state is StateMachine) {
                if (TestTriggerEventWithoutCondition((state as StateMachine).CurrentState, triggerEvent)) return true;
            }
            return false;
        }

        /// <summary>
        /// Needs Environment set. An event registered in the environment under that name is used as
        /// is, so it can also match by identity; otherwise a name-matched event is made. Returns
        /// true as soon as any top-level machine could take a transition.
        /// </summary>
        public bool PreviewTriggerEvent(string triggerEventName) {
            TriggerEvent triggerEvent;
            if (environment.Events.ContainsKey(triggerEventName)) {
                triggerEvent = environment.Events[triggerEventName];
            }
            else {
                triggerEvent = new TriggerEvent(triggerEventName);
                triggerEvent.UseNameEquality = true;
            }
            foreach (StateMachine m in stateMachines) {
                if (TestTriggerEvent(m.CurrentState, triggerEvent)) return true;
            }
            return false;
        }

        /// <summary>
        /// Condition-free counterpart of PreviewTriggerEvent, with the same event lookup and the
        /// same need for Environment.
        /// </summary>
        public bool PreviewTriggerEventWithoutCondition(string triggerEventName) {
            TriggerEvent triggerEvent;
            if (environment.Events.ContainsKey(triggerEventName)) {
                triggerEvent = environment.Events[triggerEventName];
            } else {
                triggerEvent = new TriggerEvent(triggerEventName);
                triggerEvent.UseNameEquality = true;
            }
            foreach (StateMachine m in stateMachines) {
                if (TestTriggerEventWithoutCondition(m.CurrentState, triggerEvent)) return true;
            }
            return false;
        }
        #endregion Step
    }

    #endregion Executors
}
