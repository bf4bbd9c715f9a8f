/*
 * Upgrades a version 4 workflow model to version 5 in place and returns the same object.
 * UpdateModel walks every block by index and makes several changes: it rescales block positions,
 * adds per-interface receive settings to serial port blocks, and adds an availability port to
 * device-based blocks. Sum and Multiply blocks are rebuilt by UpdateBlock as math blocks with a
 * generated formula, and connections to them are rewired at the same time. UpdateBlock does not
 * swap the new block in; it queues the old/new pair in _blocksToBeReplaced, and UpdateModel
 * applies the queue after its loop and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Tuple = System.Tuple;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Updates Persistence.WorkflowModel content
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater4To5 : IPersistentModelUpdater
    {
        /// <summary>
        /// Names PersistentWorkflowModel as the model type this updater converts.
        /// </summary>
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        /// <summary>
        /// Only version 4 is accepted, and UpdateModel checks the same number again before changing
        /// anything.
        /// </summary>
        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> {4}.AsReadOnly();
        }

        /// <summary>
        /// Converts a v4 to v5 PersistentWorkflowModel.
        /// </summary>
        /// <param name="previousModel">the persistent workflow model of version 4 to update.</param>
        /// <param name="allModels">not used.</param>
        /// <returns>the persistent model of version 5.</returns>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Any model that is not a PersistentWorkflowModel, or is at another version, is
            // returned as the same instance with no change.
            if (previousModel is PersistentWorkflowModel workflowModel && previousModel.Version == 4)
            {
                // The model is changed in place, so the returned object is the instance that was
                // passed in.
                workflowModel.Version = 5;

                // Sum and Multiply replacements are only queued inside this loop, so the list
                // being indexed keeps its length and order until the loop ends.
                for (int i = 0; i < workflowModel.Blocks.Count; i++)
                {
                    var blockToUpdate = workflowModel.Blocks[i];

                    // Every block's position is scaled by 1.65 horizontally and 1.3 vertically;
                    // for example, (100, 200) becomes (165, 260).
                    blockToUpdate.PosX *= 1.65;
                    blockToUpdate.PosY *= 1.3;

                    if (blockToUpdate.Type.Equals(SerialPortBlock.Type.Identifier))
                    {
                        // For example, properties EncodingIn1 and EncodingIn2 give a count of 2,
                        // so SeparatorString, ReceivedBytesThreshold and ReceiveTimeout are each
                        // added twice, with the suffixes 1 and 2.
                        var interfaceCount = GetInterfaceCount(blockToUpdate.Properties);
                        for (int j = 1; j <= interfaceCount; j++)
                        {
                            // The C# literal "\\n" stores two characters, a backslash followed by
                            // n, rather than a newline.
                            blockToUpdate.Properties.Add(new PersistentWorkflowProperty
                                                         {
                                                             Identifier = string.Format("{0}{1}", "SeparatorString", j),
                                                             Value = "\\n",
                                                             ValueType = typeof(string).Name
                                                         });
                            blockToUpdate.Properties.Add(new PersistentWorkflowProperty
                                                         {
                                                             Identifier = string.Format("{0}{1}", "ReceivedBytesThreshold", j),
                                                             Value = "512",
                                                             ValueType = typeof(long).Name
                                                         });
                            blockToUpdate.Properties.Add(new PersistentWorkflowProperty
                                                         {
                                                             Identifier = string.Format("{0}{1}", "ReceiveTimeout", j),
                                                             Value = "500",
                                                             ValueType = typeof(long).Name
                                                         });
                        }
                    }
                    else if (blockToUpdate.Type.Equals(SumBlock.Type.Identifier))
                    {
                        // Sum operators are expected to be '+' or '-', and the inputs are matched
                        // by the identifier fragment PortSummand.
                        UpdateBlock(blockToUpdate, workflowModel, SumBlock.PortOperators.Identifier, SumBlock.SumPortOut.Identifier, "PortSummand", true);
                    }
                    else if (blockToUpdate.Type.Equals(MultiplyBlock.Type.Identifier))
                    {
                        UpdateBlock(blockToUpdate, workflowModel, MultiplyBlock.PortOperators.Identifier, MultiplyBlock.MultiplyPortOut.Identifier, "PortFactor", false);
                    }

                    // This check runs separately from the type branches above, so any block type
                    // that the check accepts gains the port, whichever branch it took.
                    if (DeviceBasedBlockType.IsBlockTypeDeviceBased(blockToUpdate.Type))
                    {
                        var attributes = new List<PersistentWorkflowModelAttribute>();

                        // The new port is active and typed from the IsDeviceAvailable descriptor,
                        // and it carries one attribute asking it to push its value when resuming
                        // after a pause.
                        var resumeAfterPauseBehaviorPortAttribute = new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue);
                        attributes.Add(new PersistentWorkflowModelAttribute()
                                       {Name = resumeAfterPauseBehaviorPortAttribute.Name, Value = resumeAfterPauseBehaviorPortAttribute.ValueText});

                        var isDeviceAvailablePort = new PersistentWorkflowPort
                                                    {
                                                        Type = DeviceBasedBlock.IsDeviceAvailable.PortClass,
                                                        Direction = DeviceBasedBlock.IsDeviceAvailable.Direction,
                                                        DisplayName = DeviceBasedBlock.IsDeviceAvailable.DisplayName,
                                                        Identifier = DeviceBasedBlock.IsDeviceAvailable.Identifier,
                                                        Mode = PortMode.Active,
                                                        ValueType = DeviceBasedBlock.IsDeviceAvailable.DataType.Name,
                                                        Attributes = attributes
                                                    };

                        blockToUpdate.Ports.Add(isDeviceAvailablePort);
                    }
                }

                // Each old block is removed and its math replacement is appended at the end, so
                // converted blocks move to the end of the block list.
                for (var i = 0; i < _blocksToBeReplaced.Count; i++)
                {
                    workflowModel.Blocks.Remove(_blocksToBeReplaced[i].Item1);
                    workflowModel.Blocks.Add(_blocksToBeReplaced[i].Item2);
                }

                // Cleared so the shared list holds no pairs from this model when the instance is
                // used again.
                _blocksToBeReplaced.Clear();

                return workflowModel;
            }
            return previousModel;
        }

        /// <summary>
        /// Updates a Sum or Multiply block  
        /// </summary>
        /// <param name="currentBlock">The block that has to be updated.</param>
        /// <param name="workflowModel">The Model of the sympholight workflow.</param>
        /// <param name="portOperatorsIdentifier">The identifier of the property port_operators</param>
        /// <param name="outPortIdentifier">The identifier of the out port of the block to be updated.</param>
        /// <param name="inputIdentifier">The identifier header (not the entire identifier) of the inputs of the block to be updated.</param>
        /// <param name="isSumBlock">True if the block to be updated is from type Sum, otherwise False.</param>
        private void UpdateBlock(PersistentWorkflowBlock currentBlock, PersistentWorkflowModel workflowModel, string portOperatorsIdentifier, string outPortIdentifier, string inputIdentifier, bool isSumBlock)
        {
            // If the block has no IsEventBased property, the new block gets a copy of this empty
            // property.
            var eventBasedProperty = new PersistentWorkflowProperty();
            var portOperators = string.Empty;

            for (int j = 0; j < currentBlock.Properties.Count; j++)
            {
                var property = currentBlock.Properties[j];
                if (property.Identifier.Equals(portOperatorsIdentifier))
                {
                    portOperators = property.Value;
                }

                if (property.Identifier.Equals(EventTriggeredBlock.IsEventBased.Identifier))
                {
                    eventBasedProperty = property;
                }
            }
            // If the operators property is absent, portOperators stays empty and both generators
            // return an empty formula.
            var formula = isSumBlock ? GenerateSumFormula(portOperators, currentBlock.DisplayName) : GenerateMultiplyFormula(portOperators, currentBlock.DisplayName);

            // The math block has exactly two properties, the copied IsEventBased one and the
            // formula; all other old properties are dropped.
            var newProperties = new List<PersistentWorkflowProperty>
                                {
                                    new PersistentWorkflowProperty(eventBasedProperty),
                                    new PersistentWorkflowProperty
                                    {
                                        Identifier = MathBlock.Formula.Identifier, Value = formula,
                                        ValueType = MathBlock.Formula.Type.DesignTimeValueType.Name
                                    }
                                };
            var newPorts = new List<PersistentWorkflowPort>();
            // Only the output port survives, retyped and renamed as the math result port; every
            // other port of the old block is dropped.
            for (int j = 0; j < currentBlock.Ports.Count; j++)
            {
                var port = currentBlock.Ports[j];

                if (port.Identifier.Equals(outPortIdentifier))
                {
                    newPorts.Add(new PersistentWorkflowPort(port)
                                 {
                                     Type = MathBlock.ResultOutPort.PortClass,
                                     ValueType = MathBlock.ResultOutPort.DataType.DesignTimeValueType.Name,
                                     Identifier = MathBlock.ResultOutPort.Identifier,
                                     Direction = MathBlock.ResultOutPort.Direction
                                 });
                }
            }

            var newInterchangeableInput = new List<PersistentWorkflowInterchangeableInput>();

            // Inputs are renumbered from one-based suffixes to zero-based names; for example,
            // PortSummand3 becomes x2, which matches the formula variable x2 produced for the
            // third operator character.
            foreach (var persistentWorkflowInterchangeableInput in currentBlock.InterchangeableInputs)
            {
                var newInput = new PersistentWorkflowInterchangeableInput(persistentWorkflowInterchangeableInput);
                if (newInput.Type == InterchangeableInputType.Port)
                {
                    newInput.Port.Identifier = string.Format("x{0}", GetIndexFromIdentifier(newInput.Port.Identifier) - 1);
                }
                else if (newInput.Type == InterchangeableInputType.Property)
                {
                    newInput.Property.Identifier = string.Format("x{0}", GetIndexFromIdentifier(newInput.Property.Identifier) - 1);
                }

                newInterchangeableInput.Add(newInput);
            }

            var newMathBlock = new PersistentWorkflowBlock(currentBlock)
                               {
                                   DisplayName = MathBlock.Type.DisplayName,
                                   Type = MathBlock.Type.Identifier,
                                   Ports = newPorts,
                                   Properties = newProperties, InterchangeableInputs = newInterchangeableInput
                               };

            // Outgoing connections from the old output move to the result port. Incoming
            // connections whose port identifier contains inputIdentifier get the same xN renaming
            // as the inputs, and all other connections are left as they are.
            for (var j = 0; j < workflowModel.Connections.Count; j++)
            {
                if (workflowModel.Connections[j].OutBlockId == currentBlock.Id && workflowModel.Connections[j].OutPortIdentifier.Equals(outPortIdentifier))
                {
                    workflowModel.Connections[j].OutPortIdentifier = MathBlock.ResultOutPort.Identifier;
                }
                else if (workflowModel.Connections[j].InBlockId == currentBlock.Id && workflowModel.Connections[j].InPortIdentifier.Contains(inputIdentifier))
                {
                    workflowModel.Connections[j].InPortIdentifier = string.Format("x{0}", GetIndexFromIdentifier(workflowModel.Connections[j].InPortIdentifier) - 1);
                }
            }

            // The pair is queued for the first block with a matching Id, and the method then
            // returns; the swap itself happens later in UpdateModel.
            for (var i = 0; i < workflowModel.Blocks.Count; i++)
            {
                var block = workflowModel.Blocks[i];
                if (block.Id == currentBlock.Id)
                {
                    _blocksToBeReplaced.Add(new Tuple<PersistentWorkflowBlock, PersistentWorkflowBlock>(block, newMathBlock));
                    return;
                }
            }
        }
        /// <summary>
        /// Holds (old block, replacement) pairs: UpdateBlock fills it and UpdateModel applies and
        /// clears it, so each instance keeps state between those calls.
        /// </summary>
        private readonly List<Tuple<PersistentWorkflowBlock, PersistentWorkflowBlock>> _blocksToBeReplaced = new List<Tuple<PersistentWorkflowBlock, PersistentWorkflowBlock>>();

        private static string GenerateMultiplyFormula(string portOperators, string blockDisplayName)
        {
            var formula = string.Empty;

            for (int i = 0; i < portOperators.Length; i++)
            {
                if (i == 0)
                {
                    formula = "1";
                }
                if (portOperators[i] == '*')
                {
                    formula += string.Format("*x{0} ", i);
                }
                else if (portOperators[i] == '/')
                {
                    formula += string.Format("/x{0}", i);
                }
                else
                {
                    throw new InvalidDataException(string.Format("Invalid char {0} found in {1} of block {2}", portOperators[i], MultiplyBlock.PortOperators.Identifier, blockDisplayName));
                }
            }
            return formula;
        }

        /// <summary>
        /// Each character becomes xI or (-xI), and terms are joined with '+'; for example, "+-+"
        /// gives "x0+(-x1)+x2". An empty string gives an empty formula, and any other character
        /// throws InvalidDataException.
        /// </summary>
        private static string GenerateSumFormula(string portOperators, string blockDisplayName)
        {
            var formula = string.Empty;

            for (var i = 0; i < portOperators.Length; i++)
            {
                if (portOperators[i] == '+')
                {
                    formula += string.Format("x{0}", i);
                }
                else if (portOperators[i] == '-')
                {
                    formula += string.Format("(-x{0})", i);
                }
                else
                {
                    throw new InvalidDataException(string.Format("Invalid char {0} found in {1} of block {2}", portOperators[i], SumBlock.PortOperators.Identifier, blockDisplayName));
                }

                if (i != portOperators.Length - 1)
                {
                    formula += "+";
                }
            }
            return formula;
        }

        /// <summary>
        /// Returns the largest trailing number among properties whose identifier contains
        /// EncodingIn, and never less than 1, so a block with no such property still gets one set
        /// of settings.
        /// </summary>
        private static int GetInterfaceCount(List<PersistentWorkflowProperty> properties)
        {
            var interfaceCount = 1;

            for (var i = 0; i < properties.Count; i++)
            {
                if (properties[i].Identifier.Contains("EncodingIn"))
                {
                    interfaceCount = Math.Max(interfaceCount, GetIndexFromIdentifier(properties[i].Identifier));
                }
            }
            return interfaceCount;
        }
        /// <summary>
        /// Walks back over the trailing digits and parses them; for example, "PortSummand12" stops
        /// at 'd' and returns 12. Callers pass identifiers that end in digits.
        /// </summary>
        private static int GetIndexFromIdentifier(string identifier)
        {
            int firstNumberIndex = identifier.Length - 1;

            while (firstNumberIndex >= 0 && char.IsNumber(identifier[firstNumberIndex]))
            {
                if (firstNumberIndex > 0)
                {
                    firstNumberIndex--;
                }
            }

            identifier = identifier.Substring(firstNumberIndex + 1, identifier.Length - 1 - firstNumberIndex);
            return int.Parse(identifier);
        }
    }
}
