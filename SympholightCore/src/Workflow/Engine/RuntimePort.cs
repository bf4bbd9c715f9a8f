using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Workflow;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// A port of a runtime block. Ports are connected out to in; data ports carry values, event
    /// ports carry events that schedule the receiving block.
    /// </summary>
    public abstract class RuntimePort : IRuntimePort
    {
        #region Private fields

        private readonly List<RuntimeConnection> _connections = new List<RuntimeConnection>();
        // Shared with a design-time port or another runtime port by ShareAttributesWith.
        private IEnumerable<IPortAttribute> _attributes;
        private string _prefix = string.Empty;
        private string _postfix = string.Empty;
        private bool _hasRuntimeError;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimePort"/> class.
        /// </summary>
        /// <param name="owner">The owning runtime block.</param>
        /// <param name="portDescriptor">The descriptor of the port.</param>
        /// <param name="attributes">The attributes of the port, or <c>null</c> for the descriptor's.</param>
        protected RuntimePort(RuntimeBlock owner, IPortDescriptor portDescriptor, IPortAttribute[] attributes)
        {
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            PortDescriptor = portDescriptor ?? throw new ArgumentNullException(nameof(portDescriptor));
            Identifier = portDescriptor.Identifier;
            DisplayName = portDescriptor.DisplayName;
            _attributes = attributes ?? portDescriptor.Attributes ?? new IPortAttribute[0];
        }

        #endregion Constructors

        #region Public properties

        public RuntimeBlock Owner { get; }

        public IPortDescriptor PortDescriptor { get; }

        public string Identifier { get; set; }

        public string DisplayName { get; set; }

        public PortDirection Direction => PortDescriptor.Direction;

        /// <summary>
        /// Gets the current connections of the port (a copy).
        /// </summary>
        public IList<RuntimeConnection> Connections
        {
            get
            {
                lock (_connections)
                {
                    return _connections.ToList();
                }
            }
        }

        public IEnumerable<IPortAttribute> Attributes => _attributes;

        public string Prefix
        {
            get => _prefix;
            set
            {
                if (_prefix == value) return;
                _prefix = value;
                PrefixChanged?.Invoke(this, new ValueEventArgs<string>(value));
            }
        }

        public string Postfix
        {
            get => _postfix;
            set
            {
                if (_postfix == value) return;
                _postfix = value;
                PostfixChanged?.Invoke(this, new ValueEventArgs<string>(value));
            }
        }

        /// <summary>
        /// Gets whether the port has reported a runtime error.
        /// </summary>
        public bool HasRuntimeError
        {
            get => _hasRuntimeError;
            protected set
            {
                if (_hasRuntimeError == value) return;
                _hasRuntimeError = value;
                RuntimeErrorStateChanged?.Invoke(this, new ValueEventArgs<bool>(value));
            }
        }

        #endregion Public properties

        #region Events

        public event EventHandler<ValueEventArgs<bool>> RuntimeErrorStateChanged;

        public event EventHandler<ValueEventArgs<string>> PrefixChanged;

        public event EventHandler<ValueEventArgs<string>> PostfixChanged;

        #endregion Events

        #region Public methods

        public bool HasAttribute(int id)
        {
            return GetAttribute(id) != null;
        }

        public IPortAttribute GetAttribute(int id)
        {
            return _attributes.FirstOrDefault(a => a != null && a.ID == id);
        }

        /// <summary>
        /// Uses the attributes of another runtime port from now on.
        /// </summary>
        public void ShareAttributesWith(RuntimePort other)
        {
            if (other != null)
            {
                _attributes = other._attributes;
            }
        }

        /// <summary>
        /// Uses the attributes of the design-time port from now on, so changes there reach the runtime.
        /// </summary>
        public void ShareAttributesWith(IDesignTimePort designTimePort)
        {
            if (designTimePort != null)
            {
                _attributes = designTimePort.Attributes;
            }
        }

        /// <summary>
        /// Connects this port with a port of another block. The out port of the two is the source.
        /// </summary>
        /// <returns>The new connection, or <c>null</c> if the ports cannot be connected or already are.</returns>
        public RuntimeConnection Connect(RuntimePort target)
        {
            if (target == null || target == this || target.PortDescriptor.PortClass != PortDescriptor.PortClass
                || target.Direction == Direction)
            {
                return null;
            }
            var connection = (Direction & PortDirection.In) != 0
                ? new RuntimeConnection(this, target)
                : new RuntimeConnection(target, this);
            lock (_connections)
            {
                if (_connections.Any(c => c.InPort == connection.InPort && c.OutPort == connection.OutPort))
                {
                    return null;
                }
                _connections.Add(connection);
            }
            target.AddConnection(connection);
            return connection;
        }

        /// <summary>
        /// Removes the connection to the given port, on both sides.
        /// </summary>
        public void Disconnect(RuntimePort target)
        {
            RuntimeConnection[] toRemove;
            lock (_connections)
            {
                toRemove = _connections.Where(c => c.InPort == target || c.OutPort == target).ToArray();
            }
            foreach (var connection in toRemove)
            {
                Disconnect(connection);
            }
        }

        /// <summary>
        /// Removes the connection, on both sides.
        /// </summary>
        public void Disconnect(RuntimeConnection connection)
        {
            if (connection == null) return;
            connection.InPort.RemoveConnection(connection);
            connection.OutPort.RemoveConnection(connection);
        }

        public override string ToString()
        {
            return Identifier;
        }

        #endregion Public methods

        #region Private methods

        private void AddConnection(RuntimeConnection connection)
        {
            lock (_connections)
            {
                if (!_connections.Contains(connection))
                {
                    _connections.Add(connection);
                }
            }
        }

        private void RemoveConnection(RuntimeConnection connection)
        {
            lock (_connections)
            {
                _connections.Remove(connection);
            }
        }

        #endregion Private methods
    }

    /// <summary>
    /// A connection of a runtime out port to a runtime in port.
    /// </summary>
    public sealed class RuntimeConnection : WorkflowConnection<RuntimePort>
    {
        public RuntimeConnection(RuntimePort inPort, RuntimePort outPort)
            : base(inPort, outPort)
        {
        }
    }

    /// <summary>
    /// A data port without its value type: mode, data type and the queue of received values.
    /// </summary>
    public abstract class RuntimeDataPort : RuntimePort
    {
        protected RuntimeDataPort(RuntimeBlock owner, DataPortDescriptor portDescriptor, IBlockDataType dataType, IPortAttribute[] attributes)
            : base(owner, portDescriptor, attributes)
        {
            DataType = dataType ?? portDescriptor.DataType;
            // The same default as at design time: inputs passive, outputs active where allowed.
            if (portDescriptor.Direction == PortDirection.In)
            {
                CurrentPortMode = portDescriptor.PortModes.HasFlag(AllowedPortModes.Passive) ? PortMode.Passive : PortMode.Active;
            }
            else
            {
                CurrentPortMode = portDescriptor.PortModes.HasFlag(AllowedPortModes.Active) ? PortMode.Active : PortMode.Passive;
            }
        }

        public IBlockDataType DataType { get; }

        /// <summary>
        /// Gets or sets the mode: an active out port pushes its values, a passive in port is
        /// scheduled by values pushed to it.
        /// </summary>
        public PortMode CurrentPortMode { get; set; }

        /// <summary>
        /// Gets the current value, boxed.
        /// </summary>
        public object CurrentValue => GetBoxedValue();

        /// <summary>
        /// Gets the time (stopwatch ticks) the value was last set; 0 if never.
        /// </summary>
        public long LastSetTime { get; protected set; }

        public abstract int NumberOfQueuedValues { get; }

        /// <summary>
        /// Raised with the old and new value whenever the current value changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<object>> ValueChanged;

        /// <summary>
        /// Reads the value for a run of the block, boxed; see the typed overload.
        /// </summary>
        /// <returns><c>true</c> if the value is available; <c>false</c> if blocks must run first.</returns>
        public abstract bool GetValue(RuntimePort caller, out object value, out List<RuntimeBlock> waitingForBlocks);

        /// <summary>
        /// Gets the current value, boxed, without reading queued or connected values.
        /// </summary>
        public object GetCurrentValue() => CurrentValue;

        /// <summary>
        /// Gets the current value as text, written by the port's data type.
        /// </summary>
        public abstract string GetTextValue();

        /// <summary>
        /// Parses the text with the port's data type and, if it parses, sets the value as the
        /// owning block does.
        /// </summary>
        /// <returns><c>true</c> if the text was parsed and set.</returns>
        public abstract bool ParseTextValue(string text);

        /// <summary>
        /// Takes the oldest received value from the queue and makes it the current value, for
        /// the run of the block that handles its event.
        /// </summary>
        public abstract void Dequeue();

        /// <summary>
        /// Sets the value from any value the port's data type can convert.
        /// </summary>
        public abstract void SetValueFromOwner(RuntimeBlock caller, object value);

        /// <summary>
        /// Gets the value an out port hands to a newly connected in port, if it has one.
        /// </summary>
        public bool GetValueOnConnect(RuntimeDataPort inPort, out object value)
        {
            value = CurrentValue;
            return LastSetTime != 0 && inPort.DataType.CanConvertRuntime(DataType.RuntimeValueType);
        }

        /// <summary>
        /// Takes the value of a newly connected out port.
        /// </summary>
        public abstract void SetValueOnConnect(RuntimeBlock caller, object value, long lastSetTime);

        /// <summary>
        /// Receives a value pushed from a connected out port.
        /// </summary>
        internal abstract void ReceiveValue(RuntimeDataPort source, object value);

        protected abstract object GetBoxedValue();

        protected void OnValueChanged(object oldValue, object newValue)
        {
            ValueChanged?.Invoke(this, new ValueChangedEventArgs<object>(oldValue, newValue));
        }
    }

    /// <summary>
    /// A data port with a typed value.
    /// </summary>
    /// <typeparam name="TRuntimeValueType">The runtime value type.</typeparam>
    public class RuntimeDataPort<TRuntimeValueType> : RuntimeDataPort
    {
        private readonly Queue<TRuntimeValueType> _queue = new Queue<TRuntimeValueType>();
        private TRuntimeValueType _currentValue;

        public RuntimeDataPort(RuntimeBlock owner, DataPortDescriptor portDescriptor, IBlockDataType dataType, IPortAttribute[] attributes)
            : base(owner, portDescriptor, dataType, attributes)
        {
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        public new TRuntimeValueType CurrentValue => _currentValue;

        public override int NumberOfQueuedValues
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Sets the value of the port on behalf of its block. An out port hands it on to the
        /// connected in ports: passive in ports queue it and schedule their block, active in
        /// ports only keep it for their next read. A passive out port hands nothing on; its
        /// value is read when needed.
        /// </summary>
        public void SetValueFromOwner(RuntimeBlock caller, TRuntimeValueType value)
        {
            var oldValue = _currentValue;
            _currentValue = value;
            LastSetTime = Stopwatch.GetTimestamp();
            OnValueChanged(oldValue, value);

            if ((Direction & PortDirection.Out) == 0 || CurrentPortMode != PortMode.Active)
            {
                return;
            }
            foreach (var connection in Connections)
            {
                if (connection.OutPort == this && connection.InPort is RuntimeDataPort inPort)
                {
                    inPort.ReceiveValue(this, value);
                }
            }
        }

        /// <summary>
        /// Reads the value for a run of the block: the value taken from the queue for the event
        /// being run (or received directly), else the value of a connected passive out port,
        /// which is read when needed.
        /// </summary>
        /// <param name="caller">The port asking (usually this port).</param>
        /// <param name="value">The value.</param>
        /// <param name="waitingForBlocks">Blocks that must run first; <c>null</c> here, values are always present.</param>
        /// <returns><c>true</c>: the value is always available.</returns>
        public bool GetValue(RuntimePort caller, out TRuntimeValueType value, out List<RuntimeBlock> waitingForBlocks)
        {
            waitingForBlocks = null;
            if ((Direction & PortDirection.In) != 0)
            {
                foreach (var connection in Connections)
                {
                    if (connection.InPort == this && connection.OutPort is RuntimeDataPort outPort
                        && outPort.CurrentPortMode == PortMode.Passive && outPort.LastSetTime != 0)
                    {
                        value = Convert(outPort.CurrentValue);
                        SetCurrent(value);
                        return true;
                    }
                }
            }
            value = _currentValue;
            return true;
        }

        public override bool GetValue(RuntimePort caller, out object value, out List<RuntimeBlock> waitingForBlocks)
        {
            var result = GetValue(caller, out TRuntimeValueType typedValue, out waitingForBlocks);
            value = typedValue;
            return result;
        }

        public override void SetValueFromOwner(RuntimeBlock caller, object value)
        {
            SetValueFromOwner(caller, Convert(value));
        }

        public override string GetTextValue()
        {
            var value = _currentValue;
            return DataType is IRuntimeBlockDataType<TRuntimeValueType> textType
                ? textType.GetTextValueForRuntime(value)
                : value?.ToString() ?? string.Empty;
        }

        public override bool ParseTextValue(string text)
        {
            if (DataType is IRuntimeBlockDataType<TRuntimeValueType> textType
                && textType.ParseTextValueForRuntime(text, _currentValue, out var value))
            {
                SetValueFromOwner(Owner, value);
                return true;
            }
            return false;
        }

        public override void Dequeue()
        {
            TRuntimeValueType value;
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    return;
                }
                value = _queue.Dequeue();
            }
            SetCurrent(value);
        }

        public override void SetValueOnConnect(RuntimeBlock caller, object value, long lastSetTime)
        {
            SetCurrent(Convert(value));
            LastSetTime = lastSetTime;
        }

        internal override void ReceiveValue(RuntimeDataPort source, object value)
        {
            var converted = Convert(value);
            if (HasAttribute(PortInputValuesUnqueuedAttribute.AttributeID))
            {
                // Read in place: the newest value counts, nothing is queued.
                SetCurrent(converted);
                LastSetTime = Stopwatch.GetTimestamp();
                if (CurrentPortMode == PortMode.Passive)
                {
                    Owner.ScheduleBlock(this, source);
                }
            }
            else if (CurrentPortMode == PortMode.Passive)
            {
                lock (_queue)
                {
                    _queue.Enqueue(converted);
                }
                LastSetTime = Stopwatch.GetTimestamp();
                Owner.ScheduleBlock(this, source);
            }
            else
            {
                SetCurrent(converted);
                LastSetTime = Stopwatch.GetTimestamp();
            }
        }

        protected override object GetBoxedValue() => _currentValue;

        private void SetCurrent(TRuntimeValueType value)
        {
            var oldValue = _currentValue;
            _currentValue = value;
            if (!Equals(oldValue, value))
            {
                OnValueChanged(oldValue, value);
            }
        }

        // Values of another type are converted by the port's data type; a value that cannot be
        // converted reports a runtime error and gives the default value.
        private TRuntimeValueType Convert(object value)
        {
            if (value is TRuntimeValueType same)
            {
                HasRuntimeError = false;
                return same;
            }
            if (value == null)
            {
                return default(TRuntimeValueType);
            }
            if (DataType.CanConvertRuntime(value.GetType()))
            {
                HasRuntimeError = false;
                return (TRuntimeValueType)DataType.ConvertRuntime(value);
            }
            HasRuntimeError = true;
            return default(TRuntimeValueType);
        }
    }

    /// <summary>
    /// A data port whose values are of any type, handed on unchanged.
    /// </summary>
    public class RuntimeObjectDataPort : RuntimeDataPort<object>
    {
        public RuntimeObjectDataPort(RuntimeBlock owner, DataPortDescriptor portDescriptor, IBlockDataType dataType, IPortAttribute[] attributes)
            : base(owner, portDescriptor, dataType, attributes)
        {
        }
    }

    /// <summary>
    /// An event input: an event arriving schedules the block.
    /// </summary>
    public class RuntimeEventInPort : RuntimePort
    {
        public RuntimeEventInPort(RuntimeBlock owner, EventInPortDescriptor portDescriptor, IPortAttribute[] attributes)
            : base(owner, portDescriptor, attributes)
        {
        }

        /// <summary>
        /// Raised when the user asks to fire this input by hand.
        /// </summary>
        public event EventHandler InputEventExecutionRequested;

        /// <summary>
        /// Fires the input as if an event had arrived.
        /// </summary>
        public void RequestExecution()
        {
            InputEventExecutionRequested?.Invoke(this, EventArgs.Empty);
            Owner.ScheduleBlock(this, null);
        }

        /// <summary>
        /// Sets the event of this input as if it came from the given output (or none).
        /// </summary>
        public void SetEvent(RuntimeEventOutPort source)
        {
            Owner.ScheduleBlock(this, source);
        }

        internal bool ReceiveEvent(RuntimeEventOutPort source)
        {
            return Owner.ScheduleBlock(this, source);
        }
    }

    /// <summary>
    /// An event output: firing it schedules the blocks of all connected event inputs.
    /// </summary>
    public class RuntimeEventOutPort : RuntimePort
    {
        public RuntimeEventOutPort(RuntimeBlock owner, EventOutPortDescriptor portDescriptor, IPortAttribute[] attributes)
            : base(owner, portDescriptor, attributes)
        {
        }

        /// <summary>
        /// Raised when the user asks to fire this output by hand.
        /// </summary>
        public event EventHandler OutputEventExecutionRequested;

        public void RequestExecution()
        {
            OutputEventExecutionRequested?.Invoke(this, EventArgs.Empty);
            FireEvent();
        }

        /// <summary>
        /// Fires the event to all connected event inputs.
        /// </summary>
        /// <returns><c>false</c> if a connected block could not be scheduled (workflow not running).</returns>
        public bool FireEvent()
        {
            var fired = true;
            foreach (var connection in Connections)
            {
                if (connection.OutPort == this && connection.InPort is RuntimeEventInPort inPort)
                {
                    fired &= inPort.ReceiveEvent(this);
                }
            }
            return fired;
        }
    }
}
