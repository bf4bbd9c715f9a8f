/*
 * Upgrades a persisted workflow model from version 3 to version 4 in place, acting as an
 * IPersistentModelUpdater that reports the model type and the single version it accepts.
 * UpdateModel bumps the version and calls GetBlockIdentifiersChangedDict, which walks every block.
 * For each block it applies type-specific fixes, rewrites legacy port and property type names
 * through ConvertPortTypes and ConvertPropertyTypes, and records which value and converter ports
 * were renamed. Some fixes reshape the graph itself, adding or removing converter blocks and
 * connections, and read the content model from the list of all loaded models. UpdateModel then
 * rewrites connection endpoints from the recorded renames, so all port renaming has to finish
 * before any connection is remapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.ContentModel;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Has no fields; every helper is static and works only on the models passed in.
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater3To4 : IPersistentModelUpdater
    {
        /// <summary>
        /// Reports the model type handled here; UpdateModel still rechecks the runtime type and
        /// leaves any other model untouched.
        /// </summary>
        public Type GetPersistentModelType()
        {
            return typeof(Persistence.WorkflowModel.PersistentWorkflowModel);
        }

        public ReadOnlyCollection<Int32> GetSupportedPreviousVersions()
        {
            // Only version 3 is accepted, matching the version check in UpdateModel; a fresh
            // read-only list is built per call.
            return new List<Int32> { 3 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            var persistentModel = previousModel as Persistence.WorkflowModel.PersistentWorkflowModel;
            // A model of another type or version is returned unchanged rather than rejected, so
            // calling this on a model already at version 4 has no effect.
            if (persistentModel == null || previousModel.Version != 3)
                return previousModel;
            persistentModel.Version = 4;

            // Has to run before the loop below: it renames ports and also adds or removes blocks
            // and connections. The returned map is keyed by (block id, old port identifier), and
            // each value is the new identifier.
            var updatedIdentifiers = GetBlockIdentifiersChangedDict(persistentModel, allModels);
            for (var i = 0; i < persistentModel.Connections.Count; i++)
            {
                var connection = persistentModel.Connections[i];
                string currIdentifier;

                // Both ends are looked up separately because either end may be a renamed value or
                // converter port. Example: a converter input typed Integer is renamed to
                // ConverterBlock.Int64PortIn.Identifier, so a connection whose InBlockId is that
                // converter and whose InPortIdentifier is the old name now points at the new one.
                // Endpoints without an entry keep their identifier.
                if (updatedIdentifiers.TryGetValue(new Tuple<Guid, string>(connection.InBlockId, connection.InPortIdentifier), out currIdentifier))
                    connection.InPortIdentifier = currIdentifier;

                if (updatedIdentifiers.TryGetValue(new Tuple<Guid, string>(connection.OutBlockId, connection.OutPortIdentifier), out currIdentifier))
                    connection.OutPortIdentifier = currIdentifier;
            }
            // The same instance, edited in place, is returned.
            return persistentModel;
        }

        /// <summary>
        /// Makes one pass over the blocks in list order. For each block it first runs the
        /// pre-conversion fixes (converter, string builder, switch, data-changed). Next it converts
        /// data-port types and renames value and converter ports, then converts properties and
        /// interchangeable inputs. Last come fixes that override the generic conversion
        /// (mathematical, RDM, const) or restructure the graph (set and get object property). The
        /// map holds only ValueBlock and ConverterBlock data-port renames.
        /// </summary>
        private static Dictionary<Tuple<Guid,string>, string> GetBlockIdentifiersChangedDict(Persistence.WorkflowModel.PersistentWorkflowModel workflowModel, IList<IPersistentModel> allModels)
        {
            var identifiers = new Dictionary<Tuple<Guid, string>, string>();
            // Count is reread on every pass, so a converter block appended to Blocks by
            // UpdateChangeObjectBlock during this loop is visited later in the same loop and goes
            // through the converter updates as well.
            for (var i = 0; i < workflowModel.Blocks.Count; i++)
            {
                var pBlock = workflowModel.Blocks[i];
                // These fixes run before the port loop because they set raw port types (Object,
                // String) or build converter properties from the still-unconverted legacy type
                // names.
                if (pBlock.Type == ConverterBlock.Type.Identifier)
                    UpdateConverterBlock(pBlock);
                else if (pBlock.Type == StringBuilderBlock.Type.Identifier)
                    UpdateStringBuilderBlock(pBlock);
                else if (pBlock.Type == SwitchConditionBlock.Type.Identifier)
                    UpdateSwitchConditionBlock(pBlock);
                else if (pBlock.Type == DataChangedEventBlock.Type.Identifier)
                    UpdateDataChangedBlock(pBlock);

                for (var p = 0; p < pBlock.Ports.Count; p++)
                {
                    var currPort = pBlock.Ports[p];
                    // Only data ports carry value types; ports of other classes are skipped.
                    if (currPort.Type != PortClass.DataPort)
                        continue;
                    var oldId = currPort.Identifier;
                    // The type is converted before renaming, since UpdateConstBlockPorts and
                    // UpdateConverterBlockPorts pick the new identifier from the converted type.
                    // ConvertPortTypes yields only the Int64, Double, Bool, String or Object name,
                    // so one of their branches always matches.
                    currPort.ValueType = ConvertPortTypes(currPort.ValueType);
                    if (pBlock.Type == ValueBlock.Type.Identifier)
                    {
                        UpdateConstBlockPorts(currPort);
                        // Dictionary.Add throws ArgumentException if the same block id and old
                        // identifier occur twice. An entry is added even when the identifier did
                        // not change.
                        identifiers.Add(new Tuple<Guid, string>(pBlock.Id, oldId), currPort.Identifier);
                    }
                    if (pBlock.Type == ConverterBlock.Type.Identifier)
                    {
                        UpdateConverterBlockPorts(currPort);
                        identifiers.Add(new Tuple<Guid, string>(pBlock.Id, oldId), currPort.Identifier);
                    }
                }

                for (var p = 0; p < pBlock.Properties.Count; p++)
                {
                    var currProperty = pBlock.Properties[p];
                    // A Char value becomes its numeric code so it fits the Int64 type assigned
                    // below; for example "A" becomes "65". Char.Parse needs a one-character string
                    // and throws otherwise.
                    if (currProperty.ValueType == "Char")
                    {
                        var value = Char.Parse(currProperty.Value);
                        currProperty.Value = ((Int64) value).ToString();
                    }
                    else if (currProperty.ValueType == IntArrayDataType.Instance.Name)
                    {
                        // An int array moves from one semicolon-separated Value into the Values
                        // list, so "1;2;3" becomes the entries "1", "2" and "3". An empty Value
                        // keeps any existing Values, and a missing list becomes empty, so Values
                        // is never null after this branch.
                        if (!String.IsNullOrEmpty(currProperty.Value))
                            currProperty.Values = new List<String>(currProperty.Value.Split(new[] {';'}));
                        else if (currProperty.Values == null)
                            currProperty.Values = new List<String>();

                        // Value is cleared in every case so that only Values holds the array.
                        currProperty.Value = null;
                    }
                    // Runs for every property, after the Char and int-array handling, because
                    // those two steps still need the legacy type name.
                    currProperty.ValueType = ConvertPropertyTypes(currProperty.ValueType);
                }

                for (int p = 0; p < pBlock.InterchangeableInputs.Count; p++)
                {
                    var currInput = pBlock.InterchangeableInputs[p];
                    // An interchangeable input is either a port or a property. Each side gets the
                    // same type conversion as ordinary ports and properties, including the
                    // Char-to-number rewrite, but no int-array handling and no identifier
                    // renaming.
                    if (currInput.Type == InterchangeableInputType.Port)
                    {
                        currInput.Port.ValueType = ConvertPortTypes(currInput.Port.ValueType);
                    }
                    else
                    {
                        if (currInput.Property.ValueType == "Char")
                        {
                            var value = Char.Parse(currInput.Property.Value);
                            currInput.Property.Value = ((Int64)value).ToString();
                        }
                        currInput.Property.ValueType = ConvertPropertyTypes(currInput.Property.ValueType);
                    }
                }

                // These fixes run after the generic conversion and overwrite its results for the
                // blocks they handle.
                if (pBlock.Type == SumBlock.Type.Identifier || pBlock.Type == MultiplyBlock.Type.Identifier || pBlock.Type == MathBlock.Type.Identifier)
                {
                    UpdateMathematicalBlocks(pBlock);
                }
                else if (pBlock.Type == RdmObserverBlock.Type.Identifier)
                {
                    UpdateRdmBlock(pBlock);
                }
                else if (pBlock.Type == ValueBlock.Type.Identifier)
                {
                    UpdateConstBlock(pBlock);
                }
                else if (pBlock.Type == SetObjectPropertyBlock.Type.Identifier)
                {
                    // The two object-property cases also edit workflowModel.Blocks and Connections
                    // and need the content model from allModels.
                    UpdateChangeObjectBlock(workflowModel, pBlock, allModels);
                }
                else if (pBlock.Type == GetObjectPropertyBlock.Type.Identifier)
                {
                    UpdateFetchObjectBlock(workflowModel, pBlock, allModels);
                }
            }
            return identifiers;
        }

        /// <summary>
        /// When the fader fix turns the OutputValue port to Double, a String-to-Double converter
        /// fed directly by that port becomes redundant. Each such converter is removed, and every
        /// consumer of its Double output is wired straight to the changed port instead. The signal
        /// flag of the connection that fed the converter is kept on the new links.
        /// </summary>
        private static void UpdateFetchObjectBlock(Persistence.WorkflowModel.PersistentWorkflowModel workflowModel, PersistentWorkflowBlock persistentBlock, IList<IPersistentModel> allModels)
        {
            PersistentWorkflowPort changedPort = null;
            FixContentObjectBlockFaderIssue("OutputValue", persistentBlock, allModels, ref changedPort);
            if (changedPort != null)
            {
                var blocksToRemove = new List<PersistentWorkflowBlock>();
                var newConnections = new List<PersistentWorkflowConnection>();
                for (var connectionId = 0; connectionId < workflowModel.Connections.Count; connectionId++)
                {
                    // Picks connections that leave this block from the changed port; each target
                    // is then checked for being a converter block.
                    if (workflowModel.Connections[connectionId].OutBlockId == persistentBlock.Id && workflowModel.Connections[connectionId].OutPortIdentifier.Equals(changedPort.Identifier))
                    {
                        var connectedConverterBlock = workflowModel.Blocks.Find(block => block.Id == workflowModel.Connections[connectionId].InBlockId && block.Type.Equals(ConverterBlock.Type.Identifier));
                        if (connectedConverterBlock != null)
                        {
                            // Only a converter with a String DataIn port and a Double DataOut port
                            // qualifies; other converters stay in place.
                            var stringInputPort = connectedConverterBlock.Ports.Find(port => port.Identifier.Equals("DataIn") && port.ValueType == StringDataType.Instance.Name);
                            var doubleOutputPort = connectedConverterBlock.Ports.Find(port => port.Identifier.Equals("DataOut") && port.ValueType == DoubleDataType.Instance.Name);
                            if (stringInputPort != null && doubleOutputPort != null)
                            {
                                blocksToRemove.Add(connectedConverterBlock);
                                var doubleOutputPortConnections = workflowModel.Connections.FindAll(connection => connection.OutBlockId == connectedConverterBlock.Id && connection.OutPortIdentifier.Equals(doubleOutputPort.Identifier));
                                foreach (var doubleOutputPortConnection in doubleOutputPortConnections)
                                {
                                    var newConnection = new PersistentWorkflowConnection
                                    {
                                        OutBlockId = persistentBlock.Id, 
                                        OutPortIdentifier = changedPort.Identifier, 
                                        InBlockId = doubleOutputPortConnection.InBlockId,
                                        InPortIdentifier = doubleOutputPortConnection.InPortIdentifier
                                    };
                                    newConnections.Add(newConnection);
                                    var stringInputPortConnection = workflowModel.Connections.Find(connection => connection.OutBlockId == persistentBlock.Id && connection.OutPortIdentifier.Equals(changedPort.Identifier) && connection.InBlockId == connectedConverterBlock.Id && connection.InPortIdentifier.Equals(stringInputPort.Identifier));
                                    // The flag comes from the connection into the converter, not
                                    // from the one out of it, because the new connection replaces
                                    // that upstream link.
                                    if (stringInputPortConnection != null && stringInputPortConnection.SignalFlagIdSpecified)
                                    {
                                        newConnection.SignalFlagIdSpecified = true;
                                        newConnection.SignalFlagId = stringInputPortConnection.SignalFlagId;
                                    }
                                }
                            }
                        }
                    }
                }
                // Removal waits until the scan is done so the Connections list is not altered
                // while it is being indexed. Removing a block also drops every connection touching
                // it, including the old links into and out of the converter.
                foreach (var block in blocksToRemove)
                {
                    workflowModel.Blocks.Remove(block);
                    workflowModel.Connections.RemoveAll(connection => connection.InBlockId == block.Id || connection.OutBlockId == block.Id);
                }
                // The new connections are appended only after RemoveAll has run, so that pass
                // never inspects them.
                workflowModel.Connections.AddRange(newConnections);
            }
        }

        /// <summary>
        /// When the fader fix turns the NewValue input to Double, a new String-to-Double converter
        /// block is inserted in front of it. All connections that fed the port move to the
        /// converter's input, and one new connection runs from the converter's output to the port,
        /// so existing String producers still meet a matching port type.
        /// </summary>
        private static void UpdateChangeObjectBlock(Persistence.WorkflowModel.PersistentWorkflowModel workflowModel, PersistentWorkflowBlock persistentBlock, IList<IPersistentModel> allModels)
        {
            PersistentWorkflowPort changedPort = null;
            FixContentObjectBlockFaderIssue("NewValue", persistentBlock, allModels, ref changedPort);
            if (changedPort != null)
            {
                // Follows the converter layout: the two type properties name String and Double,
                // Ports[0] is the passive String input and Ports[1] the active Double output. The
                // rerouting below relies on these indexes.
                var properties = new List<PersistentWorkflowProperty>
                {
                    new PersistentWorkflowProperty
                    {
                        Identifier = ConverterBlock.InputPortTypes.Identifier,
                        Value = StringDataType.Instance.Name,
                        ValueType = ConverterBlock.InputPortTypes.Type.Name
                    },
                    new PersistentWorkflowProperty
                    {
                        Identifier = ConverterBlock.OutputPortTypes.Identifier,
                        Value = DoubleDataType.Instance.Name,
                        ValueType = ConverterBlock.OutputPortTypes.Type.Name
                    }
                };
                var ports = new List<PersistentWorkflowPort>
                {
                    new PersistentWorkflowPort
                    {
                        Identifier = ConverterBlock.StringPortIn.Identifier,
                        Direction = PortDirection.In,
                        Type = PortClass.DataPort,
                        Mode = PortMode.Passive,
                        ValueType = ConverterBlock.StringPortIn.DataType.Name
                    }, 
                    new PersistentWorkflowPort
                    {
                        Identifier = ConverterBlock.DoublePortOut.Identifier,
                        Direction = PortDirection.Out,
                        Type = PortClass.DataPort,
                        Mode = PortMode.Active,
                        ValueType = ConverterBlock.DoublePortOut.DataType.Name
                    }
                };
                // The new block is placed by scaling the original position, so (100, 200) becomes
                // (110, 240); it also shares the original block's TabView.
                var newBlockPositionX = persistentBlock.PosX*1.1;
                var newBlockPositionY = persistentBlock.PosY*1.2;
                var newBlock = new PersistentWorkflowBlock
                {
                    Id = Guid.NewGuid(), 
                    DisplayName = ConverterBlock.Type.DisplayName, 
                    Type = ConverterBlock.Type.Identifier,
                    Ports = ports,
                    Properties = properties,
                    InterchangeableInputs = new List<PersistentWorkflowInterchangeableInput>(),
                    PosX = newBlockPositionX,
                    PosY = newBlockPositionY,
                    TabView = persistentBlock.TabView
                };

                workflowModel.Blocks.Add(newBlock);
                for (var i = 0; i < workflowModel.Connections.Count; i++)
                {
                    // Every connection into the changed port is retargeted, not copied, so the
                    // port keeps no inputs other than the one added below.
                    if (workflowModel.Connections[i].InBlockId == persistentBlock.Id && workflowModel.Connections[i].InPortIdentifier.Equals(changedPort.Identifier))
                    {
                        workflowModel.Connections[i].InBlockId = newBlock.Id;
                        workflowModel.Connections[i].InPortIdentifier = newBlock.Ports[0].Identifier;
                        // A signal flag follows its connection: the flag id is added to the
                        // converter input's list and removed from the changed port's list. The
                        // changed port's SignalFlags must not be null at this point.
                        if (workflowModel.Connections[i].SignalFlagIdSpecified)
                        {
                            if (newBlock.Ports[0].SignalFlags == null)
                                newBlock.Ports[0].SignalFlags = new List<Guid>();
                            newBlock.Ports[0].SignalFlags.Add(workflowModel.Connections[i].SignalFlagId);
                            changedPort.SignalFlags.Remove(workflowModel.Connections[i].SignalFlagId);
                        }
                    }
                }

                // Added after the rerouting loop. Had it been added earlier, this connection,
                // which ends at the changed port, would itself have been retargeted to the
                // converter.
                workflowModel.Connections.Add(new PersistentWorkflowConnection
                {
                    OutBlockId = newBlock.Id,
                    OutPortIdentifier = newBlock.Ports[1].Identifier,
                    InBlockId = persistentBlock.Id,
                    InPortIdentifier = changedPort.Identifier
                });
            }
        }

        /// <summary>
        /// Before the Fader type was introduced, the PersistentWorkflowPorts and PersistentWorkflowProperties of ContentObjectBlocks had to be fixed to avoid workflows being instantly invalidated
        /// </summary>
        /// <param name="identifier">The identifier of the port and/or the property</param>
        /// <param name="persistentBlock">The block that has to be fixed</param>
        /// <param name="allModels">List of all loaded models</param>
        /// <param name="changedPort">Returns the port that has been changed, null if no port has been changed</param>
        private static void FixContentObjectBlockFaderIssue(string identifier, PersistentWorkflowBlock persistentBlock, IList<IPersistentModel> allModels, ref PersistentWorkflowPort changedPort)
        {
            PersistentWorkflowProperty objectProperty = null;
            PersistentWorkflowProperty targetProperty = null;
            // If an identifier occurs more than once among the properties, the last match wins.
            for (var p = 0; p < persistentBlock.Properties.Count; p++)
            {
                var currProperty = persistentBlock.Properties[p];
                if (currProperty.Identifier == SetObjectPropertyBlock.PropertyObject.Identifier)
                {
                    objectProperty = currProperty;
                }
                else if (currProperty.Identifier == "TargetProperty")
                {
                    targetProperty = currProperty;
                }
            }

            if (objectProperty != null && targetProperty != null)
            {
                // Only a target equal to the literal string "Fader Value" and typed as String
                // qualifies. Any other target leaves the block untouched, and changedPort stays
                // null.
                if (targetProperty.Value == "Fader Value" && targetProperty.ValueType == StringDataType.Instance.Name)
                {
                    Guid referencedObjectId;
                    if (Guid.TryParse(objectProperty.Value, out referencedObjectId))
                    {
                        // First throws InvalidOperationException when allModels holds no
                        // PersistentContentModel, so this path needs the content model loaded; the
                        // first one found is used.
                        var contentModel = allModels.First(x => x is PersistentContentModel) as PersistentContentModel;
                        if (contentModel != null)
                        {
                            // The referenced content object has to exist with the parsed ID and
                            // the type "ActionPadFaderControl"; only its existence is checked.
                            var referencedObject = contentModel.ContentObjects.Exists(obj => obj.ID == referencedObjectId && obj.Type == "ActionPadFaderControl");
                            if (referencedObject)
                            {
                                // Every port with the identifier is switched to Double. If several
                                // match, changedPort ends up as the last one, and a matching
                                // interchangeable input port found below overrides it.
                                for (var p = 0; p < persistentBlock.Ports.Count; p++)
                                {
                                    var port = persistentBlock.Ports[p];
                                    if (port.Identifier == identifier)
                                    {
                                        changedPort = port; //after port.ValueType has been changed, the change will be applied on all connections
                                        port.ValueType = DoubleDataType.Instance.Name;
                                    }
                                }

                                for (var p = 0; p < persistentBlock.InterchangeableInputs.Count; p++)
                                {
                                    var currInterchangeablePort = persistentBlock.InterchangeableInputs[p];
                                    if (currInterchangeablePort.Type == InterchangeableInputType.Port)
                                    {
                                        if (currInterchangeablePort.Port.Identifier == identifier)
                                        {
                                            changedPort = currInterchangeablePort.Port;
                                            currInterchangeablePort.Port.ValueType = DoubleDataType.Instance.Name;
                                        }
                                    }
                                    else if (currInterchangeablePort.Property.Identifier == identifier)
                                    {
                                        // An interchangeable property is retyped too but is not
                                        // reported through changedPort, so callers do no graph
                                        // rewiring for it.
                                        currInterchangeablePort.Property.ValueType = DoubleDataType.Instance.Name;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retypes only the first port matching DataChangedEventBlock.InputPort to Object. It runs
        /// before the port loop, which leaves Object unchanged.
        /// </summary>
        private static void UpdateDataChangedBlock(PersistentWorkflowBlock persistenBlock)
        {
            for (var p = 0; p < persistenBlock.Ports.Count; p++)
            {
                var currPort = persistenBlock.Ports[p];
                if (currPort.Identifier == DataChangedEventBlock.InputPort.Identifier)
                {
                    currPort.ValueType = ObjectDataType.Instance.Name;
                    return; //only 1 port
                }
            }
        }

        /// <summary>
        /// Runs after the generic property conversion. It sets min and max condition properties,
        /// matched by the ordinal prefixes "MinCondition " and "MaxCondition " with their trailing
        /// space, to the nullable double type.
        /// </summary>
        private static void UpdateRdmBlock(PersistentWorkflowBlock persistentBlock)
        {
            for (var p = 0; p < persistentBlock.Properties.Count; p++)
            {
                var currProperty = persistentBlock.Properties[p];
                if (currProperty.Identifier.StartsWith("MinCondition ", StringComparison.Ordinal) || currProperty.Identifier.StartsWith("MaxCondition ", StringComparison.Ordinal))
                {
                    currProperty.ValueType = NullableDoubleDataType.Instance.Name;
                }
            }

        }

        /// <summary>
        /// Forces every port of sum, multiply and math blocks, whatever its class, and every
        /// interchangeable input to Double, overriding the generic conversion that ran just before.
        /// </summary>
        private static void UpdateMathematicalBlocks(PersistentWorkflowBlock persistentBlock)
        {
            for (var p = 0; p < persistentBlock.Ports.Count; p++)
            {
                var currPort = persistentBlock.Ports[p];
                currPort.ValueType = DoubleDataType.Instance.Name;
            }

            for (var p = 0; p < persistentBlock.InterchangeableInputs.Count; p++)
            {
                var currInput = persistentBlock.InterchangeableInputs[p];
                if (currInput.Type == InterchangeableInputType.Port)
                    currInput.Port.ValueType = DoubleDataType.Instance.Name;
                else
                    currInput.Property.ValueType = DoubleDataType.Instance.Name;
            }
        }

        /// <summary>
        /// Chooses the converter's new port identifier from its direction and converted value type,
        /// treating any port not marked In as an output. For example, an In port typed Double
        /// becomes ConverterBlock.DoublePortIn.Identifier.
        /// </summary>
        private static void UpdateConverterBlockPorts(PersistentWorkflowPort persistentPort)
        {
            if (persistentPort.Direction == PortDirection.In)
            {
                if (persistentPort.ValueType == DoubleDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.DoublePortIn.Identifier;
                    return;
                }

                if (persistentPort.ValueType == Int64DataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.Int64PortIn.Identifier;
                    return;
                }

                if (persistentPort.ValueType == BoolDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.BoolPortIn.Identifier;
                    return;
                }

                if (persistentPort.ValueType == StringDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.StringPortIn.Identifier;
                    return;
                }

                if (persistentPort.ValueType == ObjectDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.ObjectPortIn.Identifier;
                }
            }
            else
            {
                if (persistentPort.ValueType == DoubleDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.DoublePortOut.Identifier;
                    return;
                }

                if (persistentPort.ValueType == Int64DataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.Int64PortOut.Identifier;
                    return;
                }

                if (persistentPort.ValueType == BoolDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.BoolPortOut.Identifier;
                    return;
                }

                if (persistentPort.ValueType == StringDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.StringPortOut.Identifier;
                    return;
                }

                if (persistentPort.ValueType == ObjectDataType.Instance.Name)
                {
                    persistentPort.Identifier = ConverterBlock.ObjectPortOut.Identifier;
                }
            }
        }

        /// <summary>
        /// Only the first port whose identifier ends with "Value" is examined. If that port is
        /// typed Object, the PropertyConstValue property keeps its converted type; otherwise the
        /// property takes the port's type, so an Int64 port gives the property the Int64 name. Runs
        /// after the port loop, so the port type is already converted.
        /// </summary>
        private static void UpdateConstBlock(PersistentWorkflowBlock persistentBlock)
        {
            for (var p = 0; p < persistentBlock.Ports.Count; p++)
            {
                var currPort = persistentBlock.Ports[p];
                if (currPort.Identifier.EndsWith("Value", StringComparison.Ordinal))
                {
                    for (var prop = 0; prop < persistentBlock.Properties.Count; prop++)
                    {
                        var currProperty = persistentBlock.Properties[prop];
                        if (currProperty.Identifier == "PropertyConstValue")
                        {
                            if (currPort.ValueType.Equals(ObjectDataType.Instance.Name))
                                break;
                            currProperty.ValueType = currPort.ValueType;
                            return;
                        }
                    }
                    // Stops after that first matching port whether or not the property was found.
                    break;
                }
            }
        }

        /// <summary>
        /// Same selection as the converter output branch, but with ValueBlock identifiers; the port
        /// direction is not checked.
        /// </summary>
        private static void UpdateConstBlockPorts(PersistentWorkflowPort persistentPort)
        {
            if (persistentPort.ValueType == DoubleDataType.Instance.Name)
            {
                persistentPort.Identifier = ValueBlock.DoublePortOut.Identifier;
                return;
            }

            if (persistentPort.ValueType == Int64DataType.Instance.Name)
            {
                persistentPort.Identifier = ValueBlock.Int64PortOut.Identifier;
                return;
            }

            if (persistentPort.ValueType == BoolDataType.Instance.Name)
            {
                persistentPort.Identifier = ValueBlock.BoolPortOut.Identifier;
                return;
            }

            if (persistentPort.ValueType == StringDataType.Instance.Name)
            {
                persistentPort.Identifier = ValueBlock.StringPortOut.Identifier;
                return;
            }

            if (persistentPort.ValueType == ObjectDataType.Instance.Name)
            {
                persistentPort.Identifier = ValueBlock.ObjectPortOut.Identifier;
            }
        }

        /// <summary>
        /// Runs before the port loop, so Ports[0] and Ports[1] still carry legacy type names; it
        /// relies on those indexes being input and output and throws with fewer than two ports. If
        /// the converted types differ and the output is missing from the input's forward conversion
        /// list, both ports become Object and both new type properties get the DateTime name.
        /// </summary>
        private static void UpdateConverterBlock(PersistentWorkflowBlock persistentBlock)
        {
            var inputPort = persistentBlock.Ports[0];
            var validOutputTypes = ConverterBlock.CreateForwardConversionList(ConvertPropertyTypes(inputPort.ValueType));
            var oldInputType = ConvertPortTypes(persistentBlock.Ports[0].ValueType);
            var oldOutputType = ConvertPortTypes(persistentBlock.Ports[1].ValueType);
            var dateTimeBecameObject = false;
            // Example: input Integer and output Float convert to Int64 and Double. These differ,
            // so the ports become Object only if Double is missing from the list built for Int64.
            // Equal types never trigger the fallback.
            if (!oldInputType.Equals(oldOutputType, StringComparison.Ordinal) && !validOutputTypes.Contains(oldOutputType))
            {
                persistentBlock.Ports[0].ValueType = ObjectDataType.Instance.Name;
                persistentBlock.Ports[1].ValueType = ObjectDataType.Instance.Name;
                dateTimeBecameObject = true;
            }
            
            // Properties has to be non-empty here whenever the input is not Double, or RemoveAt
            // throws.
            if (oldInputType != DoubleDataType.Instance.Name)
                persistentBlock.Properties.RemoveAt(0); //somehow, the old converters have the precision as a first property

            var property = new PersistentWorkflowProperty
            {
                Identifier = ConverterBlock.InputPortTypes.Identifier,
                DisplayName = ConverterBlock.InputPortTypes.DisplayName,
                ValueType = StringDataType.Instance.Name,
                // ReSharper disable once RedundantTernaryExpression
                Value = dateTimeBecameObject ? DateTimeDataType.Instance.Name : ConvertPropertyTypes(persistentBlock.Ports[0].ValueType)
            };

            // Inserted at index 0 and then 1, so the two type properties lead the list in that
            // order. When the ports were not forced to Object, their values are the property-style
            // names of the still-legacy port types, so Integer gives the Int64 name.
            persistentBlock.Properties.Insert(0, property);

            property = new PersistentWorkflowProperty
            {
                Identifier = ConverterBlock.OutputPortTypes.Identifier,
                DisplayName = ConverterBlock.OutputPortTypes.DisplayName,
                ValueType = StringDataType.Instance.Name,
                // ReSharper disable once RedundantTernaryExpression
                Value = dateTimeBecameObject ? DateTimeDataType.Instance.Name : ConvertPropertyTypes(persistentBlock.Ports[1].ValueType)
            };

            persistentBlock.Properties.Insert(1, property);
        }

        /// <summary>
        /// All ports become String before the port loop, where ConvertPortTypes leaves String as it
        /// is.
        /// </summary>
        private static void UpdateStringBuilderBlock(PersistentWorkflowBlock persistentBlock)
        {
            for (var p = 0; p < persistentBlock.Ports.Count; p++)
            {
                persistentBlock.Ports[p].ValueType = StringDataType.Instance.Name;
            }
        }

        /// <summary>
        /// Interchangeable input ports and the first Output port become Object; interchangeable
        /// properties are left to the generic conversion.
        /// </summary>
        private static void UpdateSwitchConditionBlock(PersistentWorkflowBlock persistentBlock)
        {
            for (int p = 0; p < persistentBlock.InterchangeableInputs.Count; p++)
            {
                var currInput = persistentBlock.InterchangeableInputs[p];
                if (currInput.Type == InterchangeableInputType.Port)
                {
                    currInput.Port.ValueType = ObjectDataType.Instance.Name;
                }
            }
            for (int p = 0; p < persistentBlock.Ports.Count; p++)
            {
                var currPort = persistentBlock.Ports[p];
                if (currPort.Identifier == SwitchConditionBlock.Output.Identifier)
                {
                    currPort.ValueType = ObjectDataType.Instance.Name;
                    return; //only 1 port
                }
            }
        }

        /// <summary>
        /// Maps any stored port type to one of five names. Legacy numeric names follow
        /// ConvertPropertyTypes, so Float gives Double. Among the other names, the
        /// DateTimeDataType, DayTimeDataType, HdrIntensityDataType, ProPhotoColorDataType,
        /// SecureStringDataType and NullableDoubleDataType names become Object. The five base names
        /// stay as they are, and every other name becomes Int64.
        /// </summary>
        private static String ConvertPortTypes(String oldType)
        {
            var type = ConvertPropertyTypes(oldType);
            if (type == oldType)
            {
                if (oldType == DateTimeDataType.Instance.Name ||
                    oldType == DayTimeDataType.Instance.Name ||
                    oldType == HdrIntensityDataType.Instance.Name ||
                    oldType == ProPhotoColorDataType.Instance.Name ||
                    oldType == SecureStringDataType.Instance.Name ||
                    oldType == NullableDoubleDataType.Instance.Name)
                    return ObjectDataType.Instance.Name;

                if (oldType != Int64DataType.Instance.Name &&
                    oldType != DoubleDataType.Instance.Name &&
                    oldType != BoolDataType.Instance.Name &&
                    oldType != StringDataType.Instance.Name &&
                    oldType != ObjectDataType.Instance.Name)
                    return Int64DataType.Instance.Name;
            }
            return type;
        }

        /// <summary>
        /// Renames only the four legacy names: Char, Byte and Integer become the Int64 name, and
        /// Float becomes the Double name. Every other string, including null, is returned as it is.
        /// </summary>
        private static String ConvertPropertyTypes(String oldType)
        {
            switch (oldType)
            {
                case "Char":
                case "Byte":
                case "Integer":
                    return Int64DataType.Instance.Name;
                case "Float":
                    return DoubleDataType.Instance.Name;
            }
            return oldType;
        }
    }
}
