/*
 * Computes a running product and quotient of numbered inputs for a workflow block, in either Int64
 * or Double arithmetic, and writes the result to one output port. The operator string property
 * holds one character per input. CreateOperationsLists turns that string into two parallel
 * delegate lists, one for each arithmetic type, and RunInternal folds them over the inputs
 * starting from 1. Each input is read from a matching property value or, failing that, from a data
 * port, and inputs that are not yet available are reported back as blocks to wait for. The port
 * and property add/remove hooks recompute which arithmetic type is used.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Creates MultiplyRuntimeBlock instances for the multiply block type; the constructor is
    /// private, so the shared Instance is the only factory object made here.
    /// </summary>
    internal sealed class MultiplyRuntimeBlockFactory : RuntimeBlockFactory
    {
        private MultiplyRuntimeBlockFactory ()
            : base (MultiplyBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock (RuntimeWorkflowModel owner,
                                                           INotifyInitialized notifyInitialized,
                                                           Guid blockId,
                                                           Object designTimeBlockIdentificator,
                                                           WorkflowScheduleModes scheduleMode,
                                                           Guid scheduleInstance)
        {
            return new MultiplyRuntimeBlock (owner, 
                                             notifyInitialized, 
                                             blockId, 
                                             designTimeBlockIdentificator, 
                                             scheduleMode, 
                                             scheduleInstance);
        }
        public static MultiplyRuntimeBlockFactory Instance = new MultiplyRuntimeBlockFactory ();
    }

    sealed class MultiplyRuntimeBlock : EventTriggeredRuntimeBlock
    {
        private readonly StringRuntimeBlockProperty _operatorStringProperty;
        /// <summary>
        /// Delegates applied in input order, one per operator character, where index i folds input
        /// i into the running result. _doubleOperations holds the same operators in Double form,
        /// and both lists are rebuilt together so their counts match the operator string length.
        /// </summary>
        private readonly List<Func<Int64, object, Int64>> _longOperations;
        private readonly List<Func<Double, object, Double>> _doubleOperations;
        /// <summary>
        /// Equals the operator string length; Calculate refuses to run when a delegate list's count
        /// differs from it.
        /// </summary>
        private Int32 _numberOfInputs;
        private IBlockDataType _currentTypeForCalculation;

        /// <summary>
        /// The setter makes Double sticky: any value is accepted while the current type is Int64,
        /// but once it is Double only Double is accepted, so a later Int64 port cannot downgrade
        /// it.
        /// </summary>
        private IBlockDataType CurrentTypeForCalculation
        {
            get
            {
                return _currentTypeForCalculation;
            }
            set
            {
                if (_currentTypeForCalculation == Int64DataType.Instance)
                {
                    _currentTypeForCalculation = value;
                }
                else if (value == DoubleDataType.Instance)
                {
                    _currentTypeForCalculation = value;
                }
            }
            
        }

        public MultiplyRuntimeBlock (RuntimeWorkflowModel owner,
                                     INotifyInitialized notifyInitialized,
                                     Guid blockId,
                                     Object designTimeBlockIdentifier,
                                     WorkflowScheduleModes scheduleMode,
                                     Guid scheduleInstance)
            : base (owner, 
                    notifyInitialized, 
                    MultiplyBlock.Type, 
                    blockId, 
                    designTimeBlockIdentifier, 
                    scheduleMode, 
                    scheduleInstance)
        {
            // The operator property must be fetched before its length is read and before
            // CreateOperationsLists iterates its value.
            _operatorStringProperty = (StringRuntimeBlockProperty)GetProperty (MultiplyBlock.PortOperators);
            _numberOfInputs = _operatorStringProperty.Value.Length;
            // Double is the starting type until a port or property hook calls
            // DetermineDataTypeForCalculation.
            _currentTypeForCalculation = DoubleDataType.Instance;
            _longOperations = new List<Func<Int64, object, Int64>> ();
            _doubleOperations = new List<Func<Double, object, Double>> ();
            // Both lists must already be allocated here, because CreateOperationsLists clears them
            // first.
            CreateOperationsLists ();
        }

        protected override bool RunInternal (object initiator,
                                             object initiatorDescriptor,
                                             RuntimePort remoteInitiator,
                                             out List<RuntimeBlock> waitingForBlocks,
                                             ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            RuntimeDataPort outPort = GetPort (MultiplyBlock.MultiplyPortOut);
            
            if (CurrentTypeForCalculation == DoubleDataType.Instance)
            {
                Double result = 1;
                Calculate (ref waitingForBlocks, ref result, _doubleOperations);
                // A non-null list means at least one input still depends on another block, so the
                // output is left untouched and the list goes back to the engine through the out
                // parameter.
                if (waitingForBlocks == null)
                {
                    SetOutPort (outPort, result);
                    return true;
                }
            }
            else if (CurrentTypeForCalculation == Int64DataType.Instance)
            {
                Int64 result = 1;
                Calculate (ref waitingForBlocks, ref result, _longOperations);
                if (waitingForBlocks == null)
                {
                    SetOutPort (outPort, result);
                    return true;
                }
            }

            // Reached when inputs are still pending or when the type is neither of the two handled
            // types; the block still reports success.
            return true;
        }

        /// <summary>
        /// A change to the operator string only rebuilds the delegate lists, while any other
        /// property change schedules the block so the result is recomputed.
        /// </summary>
        protected override void OnPropertyChanged (RuntimeBlockProperty property)
        {
            if (MultiplyBlock.PortOperators == property.Descriptor)
            {
                _numberOfInputs = _operatorStringProperty.Value.Length;
                CreateOperationsLists ();
            }
            else
            {
                Owner.ScheduleBlock (this);
            }
        }

        /// <summary>
        /// Adding or removing ports or properties can change whether any factor is Double, so each
        /// of these four hooks recomputes the arithmetic type after the base handling.
        /// </summary>
        protected override void OnPortCreated (RuntimePort port)
        {
            base.OnPortCreated (port);
            DetermineDataTypeForCalculation ();
        }

        protected override void OnPortRemoved (RuntimePort port)
        {
            base.OnPortRemoved (port);
            DetermineDataTypeForCalculation ();
        }

        protected override void OnPropertyCreated (RuntimeBlockProperty property)
        {
            base.OnPropertyCreated (property);
            DetermineDataTypeForCalculation ();
        }

        protected override void OnPropertyRemoved (RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved (property);
            DetermineDataTypeForCalculation ();
        }

        /// <summary>
        /// Converts the result to the output port's own type, so a Double calculation feeding an
        /// Int64 out port is rounded by Convert.ToInt64 to the nearest value with ties to even (2.5
        /// becomes 2). An out port of any other type receives nothing.
        /// </summary>
        private void SetOutPort<T> (RuntimeDataPort outPort, T result)
        {
            if (outPort.DataType == DoubleDataType.Instance)
            {
                var tmpPort = (RuntimeDataPort<Double>)outPort;
                tmpPort.SetValueFromOwner (this, Convert.ToDouble (result));
            }
            else if (outPort.DataType == Int64DataType.Instance)
            {
                var tmpPort = (RuntimeDataPort<Int64>)outPort;
                tmpPort.SetValueFromOwner (this, Convert.ToInt64 (result));
            }
        }

        /// <summary>
        /// Any character other than '*' becomes a division, so "*x*" multiplies, divides and then
        /// multiplies.
        /// </summary>
        private void CreateOperationsLists ()
        {
            _longOperations.Clear ();
            _doubleOperations.Clear ();

            for (int i = 0; i < _operatorStringProperty.Value.Length; i++)
            {
                if (_operatorStringProperty.Value [i] == '*')
                {
                    _longOperations.Add (delegate (Int64 operand1, object operand2)
                                         {
                                             return operand1 * Convert.ToInt64 (operand2);
                                         });
                    _doubleOperations.Add (delegate (Double operand1, object operand2)
                                           {
                                                return operand1 * Convert.ToDouble(operand2);
                                           });
                }
                else
                {
                    // Int64 division truncates toward zero (7/2 is 3) and throws
                    // DivideByZeroException on a zero divisor, whereas the Double delegate returns
                    // infinity or NaN instead.
                    _longOperations.Add (delegate (Int64 operand1, object operand2)
                                         {
                                             return operand1 / Convert.ToInt64 (operand2);
                                         });
                    _doubleOperations.Add (delegate (Double operand1, object operand2)
                                           {
                                               return operand1 / Convert.ToDouble (operand2);
                                           });
                }
            }
        }

        private Object GetInputValue (int index, 
                                      out List<RuntimeBlock> waitingFor)
        {
            waitingFor = null;
            object newParam = null;

            for (int j = 0; j < Properties.Count; j++)
            {
                RuntimeBlockProperty property = Properties [j];
                // Every other property is treated as a factor, so its identifier must have at
                // least ten characters followed by an integer, or Substring or int.Parse throws.
                if ((property.Descriptor != MultiplyBlock.PortOperators) && (property.Descriptor != EventTriggeredBlock.IsEventBased))
                {
                    // Skips a ten-character prefix and parses the 1-based number after it;
                    // "PortFactor" has ten characters, so an identifier PortFactor3 gives 3 and
                    // index 2.
                    var indexStr = property.Identifier.Substring (10);
                    var index1 = int.Parse (indexStr) - 1;
                    if (index == index1)
                    {
                        newParam = property.Value;
                        break;
                    }
                }
            }

            // A null property value counts as unset, so the port with the same number is consulted
            // instead.
            if (newParam == null)
            {
                for (int k = 0; k < Ports.Count; k++)
                {
                    if (Ports [k] is RuntimeDataPort port && port.PortDescriptor != MultiplyBlock.MultiplyPortOut)
                    {
                        var indexStr = port.Identifier.Substring (10);
                        var index1 = int.Parse (indexStr) - 1;

                        if (index == index1)
                        {
                            // Calculate treats a non-null waitingFor as meaning this value is not
                            // yet available.
                            port.GetValue (port, out Object currentValue, out waitingFor);
                            newParam = currentValue;
                            break;
                        }
                    }
                }
            }

            return newParam;
        }

        /// <summary>
        /// Skips any input that reports blocks to wait for and collects all of them into
        /// waitingForBlocks, so one run gathers every pending dependency instead of stopping at the
        /// first. A fresh list is created only when waitingForBlocks is null on entry.
        /// </summary>
        private void Calculate<T> (ref List<RuntimeBlock> waitingForBlocks, ref T result, List<Func<T, object, T>> calculationFunc)
        {
            // Rejects delegate lists whose count differs from the number of inputs taken from the
            // operator string.
            if (calculationFunc.Count != _numberOfInputs)
            {
                throw new ArgumentException ("Count");
            }

            for (int i = 0; i < _numberOfInputs; i++)
            {
                List<RuntimeBlock> waitingFor;
                object value = GetInputValue (i, out waitingFor);
                if (waitingFor == null)
                {
                    result = calculationFunc [i] (result, value);
                }
                else
                {
                    if (waitingForBlocks == null)
                    {
                        waitingForBlocks = new List<RuntimeBlock> (waitingFor);
                    }
                    else
                    {
                        waitingForBlocks.AddRange (waitingFor);
                    }
                }
            }
        }

        /// <summary>
        /// Picks Int64 unless a factor port, the output port or a factor property is Double. Ports
        /// are scanned first, and properties are checked only when no port was Double.
        /// </summary>
        private void DetermineDataTypeForCalculation ()
        {
            // Written to the field directly, bypassing the sticky setter, so the type can fall
            // back from Double to Int64.
            _currentTypeForCalculation = Int64DataType.Instance;
            foreach (RuntimePort port in Ports)
            {
                if (port is RuntimeDataPort indataPort)
                {
                    if (indataPort.Identifier.Contains ("PortFactor") || indataPort.PortDescriptor == MultiplyBlock.MultiplyPortOut)
                    {
                        if (indataPort.DataType == DoubleDataType.Instance)
                        {
                            CurrentTypeForCalculation = DoubleDataType.Instance;
                            // One Double port is enough, so the scan stops here.
                            break;
                        }
                        else if (indataPort.DataType == Int64DataType.Instance)
                        {
                            CurrentTypeForCalculation = Int64DataType.Instance;
                        }
                    }
                }
            }
            
            if(_currentTypeForCalculation != DoubleDataType.Instance)
            {
                foreach (RuntimeBlockProperty inProperty in Properties)
                {
                    if (inProperty.Identifier.Contains ("PortFactor"))
                    {
                        // Properties are judged by their descriptor's declared type, not by their
                        // current value.
                        if (inProperty.Descriptor.Type == DoubleDataType.Instance)
                        {
                            CurrentTypeForCalculation = DoubleDataType.Instance;
                            break;
                        }
                        else if (inProperty.Descriptor.Type == Int64DataType.Instance)
                        {
                            CurrentTypeForCalculation = Int64DataType.Instance;
                        }
                    }
                }
            }
        }
    }
}
