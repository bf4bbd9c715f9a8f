/*
 * Keeps a single value for a workflow block, taking it from an input data port or from the typed
 * API setters and forwarding it to whichever typed output port is current. Port and property
 * callbacks swap the active in/out ports, track whether a RunEvent port exists, and seed the
 * stored value from a constant property or from a per-block entry in a persistent value cache.
 * RunInternal either moves the value from input to output or handles the store, reset,
 * reset-to-initial and clear-cache events. PushValueToOutPort is the only place that writes the
 * output port, and it drops values whose runtime type is not exactly the output's type unless that
 * type is object.
 */
using Torverex.Contracts.Workflow;
using SympholightCore.Cache.ValueBlock;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Globalization;
using DateTimeBlockProperty = SympholightCore.Workflow.Model.Blocks.DateTimeBlockProperty;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Implements IValueRuntimeBlock by routing every SetValueAs* call through
    /// SetValueInPortFromApi and reading every GetValueAs* from the output port.
    /// </summary>
    internal sealed class ValueRuntimeBlock : EventTriggeredRuntimeBlock, IValueRuntimeBlock
    {
        /// <summary>
        /// Cache instance handed over by the factory at creation; being readonly, it stays the same
        /// even if the factory later switches to a new cache. Entries are keyed by this block's Id.
        /// </summary>
        private readonly ValueBlockEditableCache _valueBlockEditableCacheDataCacheBlock;
        private RuntimeDataPort _inPort;
        private RuntimeDataPort _outPort;
        /// <summary>
        /// Last value accepted by PushValueToOutPort or taken from the constant property; used as
        /// the fallback output when the input yields nothing better.
        /// </summary>
        private object _currentValue;
        private bool _storeEveryValueChange;
        /// <summary>
        /// Blocks the input port still depends on, refreshed only when the input is read; while it
        /// is non-null PushValueToOutPort does nothing.
        /// </summary>
        private List<RuntimeBlock> _waitingFor;
        /// <summary>
        /// True when the block is event based (RunEvent port present or IsEventBased set); then
        /// only the run event itself writes the output port.
        /// </summary>
        private bool _isRunEventActive;
        /// <summary>
        /// Becomes true after the first run-event read or after _currentValue has been pushed;
        /// until then a connected input's value does not take priority over _currentValue.
        /// </summary>
        private bool _isRunEventValueInitialized;
        /// <summary>
        /// Set when the input port or the run event triggers a run and cleared only when a value is
        /// actually written to the output port, so a pending input is re-read on later runs.
        /// </summary>
        private bool _inPortFired;

        public ValueRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, System.Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, ValueBlockEditableCache valueBlockEditableCacheDataCacheBlock) : base(owner, notifyInitialized, ValueBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _valueBlockEditableCacheDataCacheBlock = valueBlockEditableCacheDataCacheBlock;
            // Double ports serve as defaults; OnPortCreated replaces them when the ports of the
            // configured type are created.
            _outPort = GetPort<double, double>(ValueBlock.DoublePortOut);
            _inPort = GetPort<double, double>(ValueBlock.DoublePortIn);
        }

        public string ValueType => _outPort.DataType.RuntimeValueType.Name;

        public Type GetValueType()
        {
            return _outPort.DataType.RuntimeValueType;
        }

        public void SetValueAsObject(object value)
        {
            SetValueInPortFromApi(value);
        }

        public void SetValueAsString(string value)
        {
            SetValueInPortFromApi(value);
        }

        public void SetValueAsBool(bool value)
        {
            SetValueInPortFromApi(value);
        }

        public void SetValueAsLong(long value)
        {
            SetValueInPortFromApi(value);
        }

        public void SetValueAsDouble(double value)
        {
            SetValueInPortFromApi(value);
        }

        public void SetValueAsDateTime(DateTime value)
        {
            SetValueInPortFromApi(value);
        }

        /// <summary>
        /// These read the output port, not _currentValue, so a value set while the workflow is
        /// paused is not visible here.
        /// </summary>
        public object GetValueAsObject()
        {
            return _outPort.GetCurrentValue();
        }

        public string GetValueAsString()
        {
            return _outPort.GetTextValue();
        }

        /// <summary>
        /// Convert turns a null port value into false, 0, 0.0 or DateTime.MinValue; a value of a
        /// type Convert cannot handle throws.
        /// </summary>
        public bool GetValueAsBool()
        {
            return Convert.ToBoolean(_outPort.GetCurrentValue());
        }

        public long GetValueAsLong()
        {
            return Convert.ToInt64(_outPort.GetCurrentValue());
        }

        public double GetValueAsDouble()
        {
            return Convert.ToDouble(_outPort.GetCurrentValue());
        }

        public DateTime GetValueAsDateTime()
        {
            return Convert.ToDateTime(_outPort.GetCurrentValue());
        }

        /// <summary>
        /// Always returns true. When the input reports blocks it still waits for, they are returned
        /// in waitingForBlocks and nothing is written, so a later run can retry.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            // Descriptors and ports are compared by reference.
            bool initiatorIsRunEvent = initiatorDescriptor == EventTriggeredBlock.RunEvent;
            bool initiatorIsInPort = _inPort == initiator;

            // The flag stays set across runs until a value reaches the output port.
            if (initiatorIsInPort || initiatorIsRunEvent)
            {
                _inPortFired = true;
            }

            // The four command events skip the value-transfer path and are handled below.
            if (initiatorDescriptor != ValueBlock.StoreCurrentValueEventIn && initiatorDescriptor != ValueBlock.ResetValueEventIn && initiatorDescriptor != ValueBlock.ResetValueToInitialEventIn && initiatorDescriptor != ValueBlock.ClearCacheValueEventIn)
            {
                if (_outPort != null)
                {
                    // Transfer runs when the input or run event fired, or when the trigger is the
                    // output descriptor matching the output's runtime type; for the object output
                    // only while it currently holds a DateTime.
                    if (_inPortFired || (initiatorDescriptor == ValueBlock.BoolPortOut && _outPort.DataType.RuntimeValueType == typeof(bool)) ||
                        (initiatorDescriptor == ValueBlock.Int64PortOut && _outPort.DataType.RuntimeValueType == typeof(long)) ||
                        (initiatorDescriptor == ValueBlock.DoublePortOut && _outPort.DataType.RuntimeValueType == typeof(double)) ||
                        (initiatorDescriptor == ValueBlock.StringPortOut && _outPort.DataType.RuntimeValueType == typeof(string)) ||
                        (initiatorDescriptor == ValueBlock.ObjectPortOut && _outPort.CurrentValue is DateTime))
                    {
                        // Defaults to the stored value; replaced by the input value only if the
                        // input fired.
                        object currentValue = _currentValue;

                        if (_inPortFired)
                        {
                            // Also refreshes _waitingFor; a non-null list blocks every push in
                            // this run.
                            _inPort.GetValue(_inPort, out currentValue, out _waitingFor);

                            if (initiatorIsRunEvent && !_isRunEventValueInitialized)
                                _isRunEventValueInitialized = true;
                        }


                        if (_waitingFor == null)
                        {
                            // With a RunEvent present, other triggers only update _currentValue
                            // and the port is written by the run event alone. Example:
                            // _isRunEventActive true and an input trigger give setPortValue false;
                            // a run-event trigger gives true.
                            bool setPortValue = !_isRunEventActive || initiatorIsRunEvent;

                            // The read value wins when the input is connected, returned non-null
                            // and a run event has initialised the block, or when the input itself
                            // triggered with a value that is not the same object as _currentValue;
                            // otherwise _currentValue is re-pushed and the block marked
                            // initialised so later connected reads take priority.
                            if ((_inPort.Connections.Count > 0 && currentValue != null && _isRunEventValueInitialized) ||
                                (initiatorIsInPort && _currentValue != currentValue))
                            {
                                PushValueToOutPort(currentValue, _storeEveryValueChange, setPortValue);
                            }
                            else
                            {
                                PushValueToOutPort(_currentValue, _storeEveryValueChange, setPortValue);
                                _isRunEventValueInitialized = true;
                            }
                        }
                        else if (_waitingFor?.Count > 0)
                        {
                            // A copy is handed out so the engine does not hold the block's own
                            // list.
                            waitingForBlocks = new List<RuntimeBlock>();
                            waitingForBlocks.AddRange(_waitingFor);
                        }
                    }
                }
            }

            if (initiatorDescriptor == ValueBlock.StoreCurrentValueEventIn)
            {
                // Saves the output's current value as a string under this block's Id, tagged with
                // the type name from GetCacheValueTypeFromOutPort.
                ExecuteAtomicaly(() =>
                {
                    if (_outPort != null)
                    {
                        string value = Convert.ToString(_outPort.CurrentValue);
                        _valueBlockEditableCacheDataCacheBlock.AddDataCacheElement(Id, value, GetCacheValueTypeFromOutPort(_outPort.CurrentValue, _outPort.DataType.Name));
                    }
                });
            }
            else if (initiatorDescriptor == ValueBlock.ResetValueEventIn)
            {
                ExecuteAtomicaly(() =>
                {
                    // Prefers the cached value and falls back to the constant property; either is
                    // pushed without storing and always written to the port, whether or not the
                    // block is event based.
                    object cacheValue = GetCacheValue();
                    if (cacheValue == null)
                    {
                        var valueProperty = GetProperty("PropertyConstValue");
                        cacheValue = valueProperty?.Value;
                    }

                    if (cacheValue != null)
                    {
                        PushValueToOutPort(cacheValue, false, true);
                    }
                });
            }
            else if (initiatorDescriptor == ValueBlock.ResetValueToInitialEventIn)
            {
                ExecuteAtomicaly(() =>
                {
                    // Uses only the constant property and ignores the cache.
                    var valueProperty = GetProperty("PropertyConstValue");
                    var value = valueProperty?.Value;

                    if (value != null)
                    {
                        PushValueToOutPort(value, false, true);
                    }
                });
            }
            else if (initiatorDescriptor == ValueBlock.ClearCacheValueEventIn)
            {
                ExecuteAtomicaly(() =>
                {
                    // Only the cache entry is removed; the current output value stays as it is.
                    _valueBlockEditableCacheDataCacheBlock.RemoveDataCacheElement(Id);
                });
            }

            return true;
        }


        /// <summary>
        /// When the constant property appears, picks the starting value: the cached one if
        /// ActivatePersistence is on and a cache entry converts, otherwise the property value.
        /// </summary>
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            if (property.Descriptor.Identifier == "PropertyConstValue")
            {
                object value = null;
                // Expects ActivatePersistence to exist already as a bool property; the cast and
                // the Value read depend on it.
                var persistentProperty = (BoolRuntimeBlockProperty)GetProperty(ValueBlock.ActivatePersistence.Identifier);
                if (persistentProperty.Value)
                {
                    value = GetCacheValue() ?? property.Value;
                }

                if (value == null)
                {
                    value = property.Value;
                }


                // Without a RunEvent port the value goes through PushValueToOutPort with
                // setPortValue false, so only _currentValue changes, and the block is scheduled to
                // run again; with a RunEvent it is stored directly, skipping the type check, and
                // waits for that event.
                var runEvent = GetPort(EventTriggeredBlock.RunEvent);
                if (runEvent == null)
                {
                    _isRunEventActive = false;
                    PushValueToOutPort(value, false, false);
                    Owner.ScheduleBlock(this);
                }
                else
                {
                    _currentValue = value;
                }
            }
        }


        /// <summary>
        /// Re-derives the event-based flag from the RunEvent port once a model update ends,
        /// overwriting any IsEventBased value applied during the update.
        /// </summary>
        protected override void OnModelUpdateEnded()
        {
            base.OnModelUpdateEnded();
            UpdateCurrentIsRunEventActiveState();
        }


        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // IsEventBased sets the flag directly; switching it off schedules the block so the
            // value flows without the event. A non-bool value counts as off but does not schedule.
            if (property.Descriptor == EventTriggeredBlock.IsEventBased)
            {
                if (property.Value is bool isEventBased)
                {
                    _isRunEventActive = isEventBased;

                    if (!_isRunEventActive)
                    {
                        Owner.ScheduleBlock(this);
                    }
                }
                else
                {
                    _isRunEventActive = false;

                    return;
                }
            }
            else if (property.Descriptor.Identifier == "PropertyConstValue")
            {
                // After initialisation a new constant is pushed at once, written to the port only
                // when not event based; before initialisation the cache may override it and the
                // port is left untouched unless Initialized has become true meanwhile.
                ExecuteAtomicaly(() =>
                {
                    if (Initialized)
                    {
                        PushValueToOutPort(property.Value, false, !_isRunEventActive);
                    }
                    else
                    {
                        object value;
                        var activatePersistenceProperty = (BoolRuntimeBlockProperty)GetProperty(ValueBlock.ActivatePersistence.Identifier);
                        if (activatePersistenceProperty.Value)
                        {
                            value = GetCacheValue() ?? property.Value;
                        }
                        else
                        {
                            value = property.Value;
                        }
                        PushValueToOutPort(value, false, !_isRunEventActive && Initialized);
                    }
                });

                return;
            }
            else if (property.Descriptor.Identifier == ValueBlock.StoreEveryValueChange.Identifier)
            {
                // Controls whether PushValueToOutPort also stores values pushed by RunInternal and
                // the API setters; anything but a bool turns storing off.
                if (property.Value is bool isStoreEveryValueCHange)
                {
                    ExecuteAtomicaly(() => { _storeEveryValueChange = isStoreEveryValueCHange; });
                }
                else
                {
                    ExecuteAtomicaly(() => { _storeEveryValueChange = false; });
                }
            }
        }


        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);

            // Removing the constant property clears _currentValue; removing the store flag turns
            // storing off.
            if (property.Descriptor.Identifier == "PropertyConstValue")
            {
                ExecuteAtomicaly(() =>
                {
                    _currentValue = null;
                });
            }
            else if (property.Descriptor.Identifier == ValueBlock.StoreEveryValueChange.Identifier)
            {
                ExecuteAtomicaly(() => { _storeEveryValueChange = false; });
            }
        }


        protected override void OnPortCreated(RuntimePort port)
        {
            // Whichever typed output or input port is created becomes the active _outPort or
            // _inPort, replacing the constructor's double defaults; without a RunEvent the block
            // is then scheduled so the value is re-evaluated.
            if (port.PortDescriptor == ValueBlock.StringPortOut ||
                port.PortDescriptor == ValueBlock.BoolPortOut ||
                port.PortDescriptor == ValueBlock.DoublePortOut ||
                port.PortDescriptor == ValueBlock.Int64PortOut ||
                port.PortDescriptor == ValueBlock.ObjectPortOut)
            {
                ExecuteAtomicaly(() => { _outPort = (RuntimeDataPort)port; });

                var runEvent = GetPort(EventTriggeredBlock.RunEvent);

                if (runEvent == null)
                {
                    Owner.ScheduleBlock(this);
                }
            }
            else if (port.PortDescriptor == ValueBlock.StringPortIn ||
                port.PortDescriptor == ValueBlock.BoolPortIn ||
                port.PortDescriptor == ValueBlock.DoublePortIn ||
                port.PortDescriptor == ValueBlock.Int64PortIn ||
                port.PortDescriptor == ValueBlock.ObjectPortIn)
            {
                ExecuteAtomicaly(() => { _inPort = (RuntimeDataPort)port; });

                var runEvent = GetPort(EventTriggeredBlock.RunEvent);

                if (runEvent == null)
                {
                    Owner.ScheduleBlock(this);
                }
            }
        }


        protected override void OnPortDisconnected(RuntimePort ownPort, RuntimePort targetPort)
        {
            base.OnPortDisconnected(ownPort, targetPort);
            UpdateCurrentIsRunEventActiveState();
        }


        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            // The event-based flag is refreshed first because the push below depends on it.
            UpdateCurrentIsRunEventActiveState();

            // When the connection's out side is a value output and the block is not event based,
            // _currentValue is re-sent so the new connection gets the current value at once.
            if (connection.OutPort?.PortDescriptor == ValueBlock.DoublePortOut ||
                connection.OutPort?.PortDescriptor == ValueBlock.Int64PortOut ||
                connection.OutPort?.PortDescriptor == ValueBlock.BoolPortOut ||
                connection.OutPort?.PortDescriptor == ValueBlock.StringPortOut ||
                connection.OutPort?.PortDescriptor == ValueBlock.ObjectPortOut)
            {
                if (!_isRunEventActive)
                {
                    ExecuteAtomicaly(() =>
                    {
                        PushValueToOutPort(_currentValue, false, true);
                    });
                }
            }

        }


        protected override void OnPortRemoved(RuntimePort port)
        {
            ExecuteAtomicaly(() =>
            {
                // Only the output reference is cleared; a null _outPort makes RunInternal and
                // PushValueToOutPort skip their work.
                if (_outPort == port)
                {
                    _outPort = null;
                }
            });

        }

        /// <summary>
        /// Event based exactly when a RunEvent port exists.
        /// </summary>
        private void UpdateCurrentIsRunEventActiveState()
        {
            var runEvent = GetPort(EventTriggeredBlock.RunEvent);
            if (runEvent != null)
            {
                _isRunEventActive = true;
            }
            else
            {
                _isRunEventActive = false;
            }
        }


        /// <summary>
        /// Does nothing for null, while the input waits on other blocks, without an output, or on a
        /// type mismatch. Example: 5L on an Int64 output is accepted, a boxed int 5 is dropped, and
        /// any value is accepted on an object output.
        /// </summary>
        private void PushValueToOutPort(object value, bool storePersistent, bool setPortValue)
        {
            if (value != null && _waitingFor == null)
            {
                if (_outPort != null)
                {
                    if (_outPort.DataType.RuntimeValueType == value.GetType() || _outPort.DataType.RuntimeValueType == typeof(object))
                    {
                        ExecuteAtomicaly(() =>
                        {
                            _currentValue = value;
                        });

                        // Writing the port consumes the pending input trigger; with setPortValue
                        // false, _inPortFired stays set.
                        if (setPortValue)
                        {
                            _outPort.SetValueFromOwner(this, value);

                            _inPortFired = false;
                        }

                        if (storePersistent)
                        {
                            // Convert.ToString formats numbers and dates with the current culture.
                            _valueBlockEditableCacheDataCacheBlock.AddDataCacheElement(Id, Convert.ToString(value), GetCacheValueTypeFromOutPort(value, _outPort.DataType.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: Dynamic with a DateTime value gives "DateTime", Dynamic with a string gives
        /// "Dynamic", and any other type name is returned unchanged.
        /// </summary>
        private string GetCacheValueTypeFromOutPort(object value, string outPortDataTypeName)
        {
            if (outPortDataTypeName == "Dynamic")
            {
                if (value is DateTime)
                {
                    return "DateTime";
                }
            }

            return outPortDataTypeName;
        }


        /// <summary>
        /// Picks the typed reader by the output's data type singleton. A null Nullable boxes to
        /// null and a set one boxes to the plain type, so a cached Int64 comes back as a long that
        /// passes PushValueToOutPort's type check. Object outputs read a DateTime only when the
        /// constant property is of DateTime type; every other case returns null.
        /// </summary>
        private object GetCacheValue()
        {
            object initialValue = null;

            ExecuteAtomicaly(() =>
            {
                var outPort = _outPort;
                if (outPort != null)
                {
                    if (_outPort.DataType == Int64DataType.Instance)
                    {
                        initialValue = GetCacheValueAsInt64();
                    }
                    else if (_outPort.DataType == DoubleDataType.Instance)
                    {
                        initialValue = GetCacheValueAsDouble();
                    }
                    else if (_outPort.DataType == BoolDataType.Instance)
                    {
                        initialValue = GetCacheValueAsBool();
                    }
                    else if (_outPort.DataType == StringDataType.Instance)
                    {
                        initialValue = GetCacheValueAsString();
                    }
                    else if (_outPort.DataType == ObjectDataType.Instance)
                    {
                        if (GetPropertyById("PropertyConstValue").Descriptor.Type == DateTimeDataType.Instance)
                        {
                            initialValue = GetCacheValueAsDataTime();
                        }
                    }
                }
            });

            return initialValue;
        }


        private object GetDataCacheValue(out string cacheValueType)
        {
            // The cache call overwrites this out value.
            cacheValueType = string.Empty;

            return _valueBlockEditableCacheDataCacheBlock.GetDataCacheValue(Id, out cacheValueType);
        }


        /// <summary>
        /// Converts the cached object according to its recorded type name; an unknown type name or
        /// any exception from a cast or conversion yields null.
        /// </summary>
        private DateTime? GetCacheValueAsDataTime()
        {
            DateTime? value = null;

            try
            {
                string cacheValueType;
                var cachedValue = GetDataCacheValue(out cacheValueType);

                if (cachedValue != null)
                {
                    if (cacheValueType == DateTimeBlockProperty.Type.Name)
                    {
                        value = (DateTime)cachedValue;
                    }
                    else if (cacheValueType == StringBlockProperty.Type.Name)
                    {
                        value = Convert.ToDateTime((string)cachedValue);
                    }
                    else if (cacheValueType == Int64BlockProperty.Type.Name)
                    {
                        value = Convert.ToDateTime((long)cachedValue);
                    }
                }
            }
            catch
            {
            }


            return value;
        }


        /// <summary>
        /// Doubles and longs are true when non-zero; strings must read True or False, ignoring
        /// case, so "1" throws and the result is null.
        /// </summary>
        private bool? GetCacheValueAsBool()
        {
            bool? value = null;

            try
            {
                string cacheValueType;
                var cachedValue = GetDataCacheValue(out cacheValueType);

                if (cachedValue != null)
                {
                    if (cacheValueType == BoolBlockProperty.Type.Name)
                    {
                        value = (bool)cachedValue;
                    }
                    else if (cacheValueType == DoubleBlockProperty.Type.Name)
                    {
                        value = Convert.ToBoolean(cachedValue);
                    }
                    else if (cacheValueType == Int64BlockProperty.Type.Name)
                    {
                        value = Convert.ToBoolean(cachedValue);
                    }
                    else if (cacheValueType == StringBlockProperty.Type.Name)
                    {
                        value = Convert.ToBoolean(cachedValue);
                    }
                }
            }
            catch
            {
            }


            return value;
        }

        /// <summary>
        /// Bool maps to 1 or 0; string parsing follows the current culture. Failures yield null.
        /// </summary>
        private double? GetCacheValueAsDouble()
        {
            double? value = null;

            try
            {
                string cacheValueType;
                var cachedValue = GetDataCacheValue(out cacheValueType);

                if (cachedValue != null)
                {
                    if (cacheValueType == BoolBlockProperty.Type.Name)
                    {
                        value = Convert.ToDouble((bool)cachedValue);
                    }
                    else if (cacheValueType == DoubleBlockProperty.Type.Name)
                    {
                        value = (double)cachedValue;
                    }
                    else if (cacheValueType == Int64BlockProperty.Type.Name)
                    {
                        value = Convert.ToDouble((long)cachedValue);
                    }
                    else if (cacheValueType == StringBlockProperty.Type.Name)
                    {
                        value = Convert.ToDouble((string)cachedValue);
                    }
                }
            }
            catch
            {
            }

            return value;
        }


        /// <summary>
        /// Double and DateTime use the invariant culture, so 1.5 becomes "1.5" in any culture; bool
        /// and long use Convert's defaults.
        /// </summary>
        private string GetCacheValueAsString()
        {
            string value = null;

            try
            {
                string cacheValueType;
                var cachedValue = GetDataCacheValue(out cacheValueType);

                if (cachedValue != null)
                {
                    if (cacheValueType == StringBlockProperty.Type.Name)
                    {
                        value = (string)cachedValue;
                    }
                    else if (cacheValueType == BoolBlockProperty.Type.Name)
                    {
                        value = Convert.ToString(cachedValue);
                    }
                    else if (cacheValueType == DateTimeBlockProperty.Type.Name)
                    {
                        value = Convert.ToString((DateTime)cachedValue, CultureInfo.InvariantCulture);
                    }
                    else if (cacheValueType == DoubleBlockProperty.Type.Name)
                    {
                        value = Convert.ToString((double)cachedValue, CultureInfo.InvariantCulture);
                    }
                    else if (cacheValueType == Int64BlockProperty.Type.Name)
                    {
                        value = Convert.ToString((long)cachedValue);
                    }
                }
            }
            catch
            {
            }

            return value;
        }


        /// <summary>
        /// Doubles round to the nearest integer with ties to even, so 2.5 gives 2 and 3.5 gives 4;
        /// out-of-range values and unparsable strings throw and yield null.
        /// </summary>
        private long? GetCacheValueAsInt64()
        {
            long? value = null;

            try
            {
                string cacheValueType;
                var cachedValue = GetDataCacheValue(out cacheValueType);

                if (cachedValue != null)
                {
                    if (cacheValueType == Int64BlockProperty.Type.Name)
                    {
                        value = (long)cachedValue;
                    }
                    else if (cacheValueType == BoolBlockProperty.Type.Name)
                    {
                        value = Convert.ToInt64((bool)cachedValue);
                    }
                    else if (cacheValueType == DateTimeBlockProperty.Type.Name)
                    {
                        value = Convert.ToInt64((DateTime)cachedValue);
                    }
                    else if (cacheValueType == DoubleBlockProperty.Type.Name)
                    {
                        value = Convert.ToInt64((double)cachedValue);
                    }
                    else if (cacheValueType == StringBlockProperty.Type.Name)
                    {
                        value = Convert.ToInt64((string)cachedValue);
                    }
                }
            }
            catch
            {
            }


            return value;
        }


        /// <summary>
        /// Null is ignored. The value goes through the input port and _currentValue takes the
        /// port's CurrentValue; while the workflow is paused the output port is not updated,
        /// otherwise the value is pushed and stored when StoreEveryValueChange is on.
        /// </summary>
        private void SetValueInPortFromApi(object value)
        {
            ExecuteAtomicaly(() =>
            {
                if (value != null)
                {
                    _inPort.SetValueFromOwner(this, value);

                    _currentValue = _inPort.CurrentValue;

                    if (!Owner.WorkflowPaused)
                        PushValueToOutPort(_currentValue, _storeEveryValueChange, true);
                }
            });
        }
    }
}
