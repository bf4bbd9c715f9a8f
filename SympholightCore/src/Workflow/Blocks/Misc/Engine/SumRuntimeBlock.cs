using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Runtime implementation of a block that adds and subtracts a variable number of numeric values
    /// </summary>
    internal sealed class SumRuntimeBlock : EventTriggeredRuntimeBlock
    {
        #region Attributes

        /// <summary>
        /// Holds the string that define what kind of operations the block do
        /// </summary>
        private readonly StringRuntimeBlockProperty _operatorStringProperty;

        /// <summary>
        /// Int calculationlist
        /// </summary>
        private readonly List<Func<long, object, long>> _longOperations;

        /// <summary>
        /// double-calculationlist
        /// </summary>
        private readonly List<Func<double, object, double>> _doubleOperations;

        /// <summary>
        /// Contains the number of inputs
        /// </summary>
        private int _numberOfInputs;

        /// <summary>
        /// Contains the data type used for most efficient calculation
        /// </summary>
        private IBlockDataType _currentTypeForCalculation;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="SumRuntimeBlock"/> class
        /// </summary>
        /// <param name="owner">Reference to the runtime workflow model</param>
        /// <param name="notifyInitialized">Reference to the <see cref="INotifyInitialized"/> instance</param>
        /// <param name="blockId">The id of the runtime block</param>
        /// <param name="designTimeBlockIdentifier">The id of the according design time block</param>
        /// <param name="scheduleMode">The execution mode</param>
        /// <param name="scheduleInstance">The id (instance-id) of the schedule</param>
        public SumRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, SumBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _operatorStringProperty = (StringRuntimeBlockProperty)GetProperty<string, string>(SumBlock.PortOperators);
            // Each character of the operator string stands for one input, so its length is the
            // number of inputs.
            _numberOfInputs = _operatorStringProperty.Value.Length;
            // The block starts in double mode until a port or property event calls
            // DetermineDataTypeForCalculation.
            _currentTypeForCalculation = DoubleDataType.Instance;
            _longOperations = new List<Func<long, object, long>>();
            _doubleOperations = new List<Func<double, object, double>>();

            //Create the operationlist
            CreateOperationsLists();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating the actual used type for calculation, calculates only with int's
        /// until the first double-value was found, then the value will switch to double
        /// </summary>
        private IBlockDataType CurrentTypeForCalculation
        {
            get
            {
                return _currentTypeForCalculation;
            }
            set
            {
                //Go to double-calculation only, when int was marked before because one of the input ports was typed with int's
                if (_currentTypeForCalculation == Int64DataType.Instance)
                {
                    // While the mode is Int64, any value is accepted, so Int64 can stay Int64 or
                    // move to double.
                    _currentTypeForCalculation = value;
                }

                //Once the switch to double was done, retain until we get new ports to calculate with
                if (value == DoubleDataType.Instance)
                {
                    // Once the mode is double, it stays double. Only
                    // DetermineDataTypeForCalculation, which writes the field directly, can reset
                    // it to Int64.
                    _currentTypeForCalculation = value;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called, when the execution is eventneeded (manual start, dataflow-driven)
        /// </summary>
        /// <param name="initiator">The initiator of the run</param>
        /// <param name="initiatorDescriptor">The run descriptor of the initiator</param>
        /// <param name="remoteInitiator">The initiator, who demands a run</param>
        /// <param name="waitingForBlocks">Describes, if the execution must be suspended and who are the initiators (otherwise null)</param>
        /// <param name="blockRequestedReschedule">Indicates, if the workflow model should schedule the block once again</param>
        /// <returns>true on success, false on failure (see <see cref="RuntimeBlock.LastException"/>)</returns>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // The output is fetched as a double port, but SetOutPort checks the port's actual data
            // type before casting.
            RuntimeDataPort outPort = GetPort<double, double>(SumBlock.SumPortOut);

            //Go into calculation mode
            if (CurrentTypeForCalculation == DoubleDataType.Instance)
            {
                double result = 0;
                Calculate(ref waitingForBlocks, ref result, _doubleOperations);

                //Only continue, when we do not wait for any other blocks
                if (waitingForBlocks == null)
                {
                    // No output is written while inputs are pending, so the port keeps its
                    // previous value.
                    SetOutPort(outPort, result);
                }
            }
            else if (CurrentTypeForCalculation == Int64DataType.Instance)
            {
                long result = 0;
                Calculate(ref waitingForBlocks, ref result, _longOperations);
                
                //Only continue, when we do not wait for any other blocks
                if (waitingForBlocks == null)
                {
                    SetOutPort(outPort, result);
                }
            }

            return true;
        }

        /// <summary>
        /// Called, when a property was changed
        /// </summary>
        /// <param name="property">The property that was changed</param>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // When the operators change, the operation lists are rebuilt before the block is
            // rescheduled.
            if (SumBlock.PortOperators == property.Descriptor)
            {
                // The count and the operation lists are updated together, so Calculate's count
                // check passes.
                _numberOfInputs = _operatorStringProperty.Value.Length;
                CreateOperationsLists();
                this.Owner.ScheduleBlock(this);
            }
            else
            {
                // Any other property is a constant summand, so changing it only needs a new run.
                this.Owner.ScheduleBlock(this);
            }
        }

        /// <summary>
        /// Called, when a port was created dynamically
        /// </summary>
        /// <param name="port">The runtime port</param>
        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            // Adding or removing ports or summand properties can change whether any input is
            // double, so the mode is recomputed each time.
            DetermineDataTypeForCalculation();
        }

        /// <summary>
        /// Called, when a port was removed dynamically
        /// </summary>
        /// <param name="port">The runtime port</param>
        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);
            DetermineDataTypeForCalculation();
        }
        
        /// <summary>
        /// Called, when a property was created dynamically
        /// </summary>
        /// <param name="property">The new property</param>
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            DetermineDataTypeForCalculation();
        }

        /// <summary>
        /// Called, when a property was removed dynamically
        /// </summary>
        /// <param name="property">The removed property</param>
        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);
            DetermineDataTypeForCalculation();
        }

        #endregion Methods

        #region HelperMethods

        /// <summary>
        /// Sets the result to the out-port
        /// </summary>
        /// <typeparam name="T">Result data type</typeparam>
        /// <param name="outPort">The runtime data port</param>
        /// <param name="result">The result</param>
        private void SetOutPort<T>(RuntimeDataPort outPort, T result)
        {
            //Set the result to the output port, with a double-check of datatype and an according cast to boost performance
            if (outPort.DataType == DoubleDataType.Instance)
            {
                RuntimeDataPort<double> doubleOutPort = (RuntimeDataPort<double>)outPort;
                doubleOutPort.SetValueFromOwner(this, Convert.ToDouble(result));
            }
            else if (outPort.DataType == Int64DataType.Instance)
            {
                RuntimeDataPort<long> longOutPort = (RuntimeDataPort<long>)outPort;
                longOutPort.SetValueFromOwner(this, Convert.ToInt64(result));
            }
        }

        /// <summary>
        /// Creates the lists witch operations will be used for calculation
        /// </summary>
        private void CreateOperationsLists()
        {
            // Both lists are rebuilt together, so either one can be used, depending on the current
            // calculation mode.
            _longOperations.Clear();
            _doubleOperations.Clear();

            //Create the operation-lists
            for (int i = 0; i < _operatorStringProperty.Value.Length; i++)
            {
                // Any character other than '+' counts as subtraction. For example, "+-x" gives 0 +
                // a - b - c.
                if (_operatorStringProperty.Value[i] == '+') //Add
                {
                    // Long addition here is unchecked by default, so overflow wraps around instead
                    // of throwing.
                    _longOperations.Add((operand1, operand2) => operand1 + Convert.ToInt64(operand2));
                    _doubleOperations.Add((operand1, operand2) => operand1 + Convert.ToDouble(operand2));
                }
                else //subtract
                {
                    _longOperations.Add((operand1, operand2) => operand1 - Convert.ToInt64(operand2));
                    _doubleOperations.Add((operand1, operand2) => operand1 - Convert.ToDouble(operand2));
                }
            }
        }

        /// <summary>
        /// Gets the input value by the specified index
        /// </summary>
        /// <param name="index">The index of the input to read the value from</param>
        /// <param name="waitingFor">How long should we wait, is there actually no loop in dataflow?</param>
        /// <returns>The actual input value</returns>
        private object GetInputValue(int index, out List<RuntimeBlock> waitingFor)
        {
            waitingFor = null;
            object value = null;
            
            //First, we check the properties
            for (int i = 0; i < Properties.Count; i++)
            {
                RuntimeBlockProperty rbp = Properties[i];
                // Properties other than the operator string and the event flag are taken to be
                // constant inputs.
                if (rbp.Descriptor != SumBlock.PortOperators && rbp.Descriptor != EventTriggeredBlock.IsEventBased)
                {
                    // The first 11 characters of the identifier are skipped, and the rest is
                    // parsed as a 1-based index, so input 0 is suffix "1". A suffix that is not a
                    // number throws here.
                    string indexText = rbp.Identifier.Substring(11);
                    int propertyIndex = int.Parse(indexText) - 1;
                    if (index == propertyIndex)
                    {
                        // A constant property takes precedence over a port with the same index.
                        value = rbp.Value;
                        break;
                    }
                }
            }

            //Only when we didnt found a property with the desired index
            if (value == null)
            {
                //Then we check the in-ports
                for (int i = 0; i < Ports.Count; i++)
                {
                    RuntimeDataPort rdp = Ports[i] as RuntimeDataPort;
                    if (rdp != null && SumBlock.SumPortOut != rdp.PortDescriptor)
                    {
                        string indexText = rdp.Identifier.Substring(11);
                        int propertyIndex = int.Parse(indexText) - 1;
                        if (index == propertyIndex)
                        {
                            // If neither a property nor a port matches, the value stays null;
                            // Convert then turns it into 0.
                            rdp.GetValue(rdp, out value, out waitingFor);
                            break;
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Calculates the summ of the inputs
        /// </summary>
        /// <typeparam name="T">Double or Int64</typeparam>
        /// <param name="waitingForBlocks">Will be filled, if we have to wait for any blocks</param>
        /// <param name="result">The calculation result</param>
        /// <param name="calculationFunc">The funktion list, depending on the given operators</param>
        private void Calculate<T>(ref List<RuntimeBlock> waitingForBlocks, ref T result, List<Func<T, object, T>> calculationFunc)
        {
            if (calculationFunc.Count != _numberOfInputs)
            {
                // This guards against the operator string and the lists getting out of step.
                throw new ArgumentException("Count");
            }
            
            //Execute the calculation
            for (int i = 0; i < _numberOfInputs; i++)
            {
                List<RuntimeBlock> waitingFor;
                object value = GetInputValue(i, out waitingFor);

                //Check if we have to wait for other blocks
                if (waitingFor != null)
                {
                    if (waitingForBlocks == null)
                    {
                        waitingForBlocks = new List<RuntimeBlock>(waitingFor);
                    }
                    else
                    {
                        waitingForBlocks.AddRange(waitingFor);
                    }
                }
                else //Only do the calculation step, when we dont have to wait for other blocks
                {
                    // Operations are applied left to right onto the running result, which starts
                    // at 0. So "-+" with inputs 3 and 5 gives 0 - 3 + 5 = 2.
                    result = calculationFunc[i](result, value);
                }
            }
        }

        /// <summary>
        /// Determins the most effienent datatype to be used for calculation
        /// </summary>
        private void DetermineDataTypeForCalculation()
        {
            //suppose making integer calculation
            _currentTypeForCalculation = Int64DataType.Instance;

            //determin the datatype of ports by checking the out port
            foreach (RuntimePort rp in this.Ports)
            {
                RuntimeDataPort rdp = rp as RuntimeDataPort;
                if (rdp != null)
                {
                    if (rdp.Identifier.Contains("PortSummand") || rdp.PortDescriptor == SumBlock.SumPortOut)
                    {
                        if (rdp.DataType == DoubleDataType.Instance)
                        {
                            // One double summand or a double output is enough for the whole block
                            // to use double, so the search stops early.
                            CurrentTypeForCalculation = DoubleDataType.Instance;
                            return;
                        }
                        else if (rdp.DataType == Int64DataType.Instance)
                        {
                            CurrentTypeForCalculation = Int64DataType.Instance;
                        }
                    }
                }
            }

            //Only when no port is double, we determin the type by the properties 
            if (_currentTypeForCalculation != DoubleDataType.Instance)
            {
                foreach (RuntimeBlockProperty rbp in this.Properties)
                {
                    // Properties are checked only when no port is double, so a double constant
                    // also switches the mode.
                    if (rbp.Identifier.Contains("PortSummand"))
                    {
                        if (rbp.Descriptor.Type == DoubleDataType.Instance)
                        {
                            CurrentTypeForCalculation = DoubleDataType.Instance;
                            return;
                        }
                        else if (rbp.Descriptor.Type == Int64DataType.Instance)
                        {
                            CurrentTypeForCalculation = Int64DataType.Instance;
                        }
                    }
                }
            }
        }
        #endregion HelperMethods
    }
}
