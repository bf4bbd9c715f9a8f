/*
 * Rebuilds a design-time workflow model, or a single template, from its saved form. Blocks are
 * created first and their ports are indexed by block id and port identifier. Signal flags are then
 * rebuilt from the ports that list them, and last the connections are wired through that port
 * index. LoadFromPersistentModel runs the full-model path inside a silent update on the parent: it
 * clears the parent and recreates its tabs before calling LoadBlocks. Blocks on missing tabs,
 * flags without an owner and out ports carrying several flags are removed or repaired, and each
 * change is reported to the show file logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Reads a persistent workflow model into the design-time model passed to the constructor.
    /// </summary>
    public sealed class PersistentModelReader : IPersistentModelReader
    {
        /// <summary>
        /// Target model that LoadFromPersistentModel clears and refills. It is set once in the
        /// constructor.
        /// </summary>
        private readonly IDesignTimeWorkflowModel _parent;

        /// <summary>
        /// Only this exact version is accepted. A model saved with version 12, for example, makes
        /// LoadFromPersistentModel return false before the parent is touched.
        /// </summary>
        public const int PersistentModelVersion = 13;

        public PersistentModelReader(IDesignTimeWorkflowModel parent)
        {
            _parent = parent;
        }

        #region Implementation of IPersistentModelReader

        /// <summary>
        /// Together with GetPersistentModelType, reports the pair of model types this reader
        /// converts between.
        /// </summary>
        public Type GetEditableModelType()
        {
            return typeof (DesignTimeWorkflowModel);
        }

        public Type GetPersistentModelType()
        {
            return typeof (PersistentWorkflowModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        /// <summary>
        /// Returns false without changing the parent when the input is not a
        /// PersistentWorkflowModel or its version differs. Otherwise the result is true only if
        /// both block loading and EndSilentUpdate succeed.
        /// </summary>
        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            var source = persistentModel as PersistentWorkflowModel;
            if (source == null || source.Version != PersistentModelVersion)
            {
                return false;
            }

            // Every change up to EndSilentUpdate is bracketed as a silent update, and the result
            // of ending it is folded into success.
            _parent.BeginSilentUpdate();

            // If LoadBlocks throws, success stays false, so the finally block still clears the
            // parent before the exception propagates.
            var success = false;
            try
            {
                _parent.Clear();
                foreach (var tab in source.Tabs)
                {
                    // Tabs are recreated in saved order before any block is loaded, because
                    // LoadBlocks matches each block's ShowTab against TabList.
                    _parent.InsertTabAt(int.MaxValue, new WorkflowTabModel(tab.Name, tab.Id));
                }
                success = LoadBlocks(_parent, source);
            }
            finally
            {
                // Either failure alone is enough to clear the model: true &= false gives false.
                success &= _parent.EndSilentUpdate();
                if (!success)
                {
                    // A failed load leaves an empty model rather than a partly loaded one.
                    _parent.Clear();
                }
                // Ensures at least one tab exists even after a failed or empty load, so TabList[0]
                // on the next line can be read.
                if (_parent.TabList.Count == 0)
                {
                    _parent.CreateTab("Tab 1");
                }
                _parent.CurrentTab = _parent.TabList[0];
            }
            return success;
        }

        /// <summary>
        /// Returns false for every input; no incremental update is done by this reader.
        /// </summary>
        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            return false;
        }

        #endregion Implementation of IPersistentModelReader

        /// <summary>
        /// Loads the persistent template into the model and returns the block that is assigned to the
        /// template itself.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="persistentTemplate"></param>
        /// <returns></returns>
        public static IDesignTimeBlock LoadPersistentTemplate(IDesignTimeWorkflowModel model, IPersistentWorkflowTemplate persistentTemplate)
        {
            // Set only when a loaded block's id equals TemplateBlockId. It is returned, so the
            // result is null if no block matches.
            TemplateDesignTimeBlock templateBlock = null;
            var ports = new Dictionary<PortKey, IDesignTimePort>(new PortKeyComparer());

            // Holds the last TemplateDesignTimeBlock loaded. It receives the template id and
            // version, names the template in the warning and gets ActOnTemplateLoaded once
            // connections exist.
            TemplateDesignTimeBlock designTimeBlockToSerialize = null;
            // First load all blocks, and the ports of those blocks.
            for (var block = 0; block < persistentTemplate.Blocks.Count; block++)
            {
                // Blocks that fail to load are skipped, so their ports never enter the index and
                // connections to them are discarded by LoadConnections.
                var currentBlock = LoadPersistentBlock(model, persistentTemplate.Blocks[block]);
                if (currentBlock == null)
                {
                    continue;
                }

                var designTimeBlock = currentBlock as TemplateDesignTimeBlock;
                if (designTimeBlock != null)
                {
                    designTimeBlockToSerialize = designTimeBlock;
                    designTimeBlock.TemplateId = persistentTemplate.TemplateId;
                    designTimeBlock.Version = persistentTemplate.Version;
                }

                for (var port = 0; port < currentBlock.Ports.Count; port++)
                {
                    var key = new PortKey { BlockId = currentBlock.Id, PortIdentifier = currentBlock.Ports[port].Identifier };
                    // Dictionary.Add throws ArgumentException on a duplicate block/port key here.
                    // LoadBlocks assigns through the indexer instead, so there a later duplicate
                    // silently wins.
                    ports.Add(key, currentBlock.Ports[port]);
                }

                // Also add the ports of interchangeable inputs
                for (int i = 0; i < currentBlock.InterchangeableInputs.Count; i++)
                {
                    IDesignTimeInterchangeableInput designTimeInterchangeableInput = currentBlock.InterchangeableInputs[i];
                    // Only interchangeable inputs that currently hold a port contribute to the
                    // index; other content types are ignored.
                    if (designTimeInterchangeableInput.CurrentContentType == InterchangeableInputType.Port)
                    {
                        IDesignTimePort port = (IDesignTimePort)designTimeInterchangeableInput.CurrentContent;
                        var key = new PortKey { BlockId = currentBlock.Id, PortIdentifier = port.Identifier };
                        ports.Add(key, port);
                    }
                }

                if (currentBlock.Id == persistentTemplate.TemplateBlockId)
                {
                    // The cast throws InvalidCastException if the block with the template's id is
                    // not a TemplateDesignTimeBlock.
                    templateBlock = (TemplateDesignTimeBlock)currentBlock;
                    templateBlock.DisplayName = persistentTemplate.Name;
                }
            }
            // Second load all signal flags
            string removedSignalFlags = string.Empty;
            for (var flag = 0; flag < persistentTemplate.SignalFlags.Count; flag++)
            {
                // Each flag is attached to every indexed port that lists its id. A flag left
                // without an owning port is only named in the warning and is not removed from the
                // model here.
                var signalFlag = LoadPersistentSignalFlag(model, persistentTemplate.SignalFlags[flag], ports.Values);
                if (signalFlag.OwningPort == null)
                {
                    // Each name is preceded by a newline, so the warning lists one flag per line
                    // after its header.
                    removedSignalFlags = removedSignalFlags + "\n" + signalFlag.Name;
                    continue;
                }
            }
            if (!string.IsNullOrEmpty(removedSignalFlags))
            {
                string templateName = designTimeBlockToSerialize == null ? string.Empty : designTimeBlockToSerialize.DisplayName;
                // Insert(0, ...) puts the header in front of the collected names. The template
                // name is empty when no TemplateDesignTimeBlock was loaded.
                ShowFileManager.NotifyLog.Warn(removedSignalFlags.Insert(0, $"Sympholight removes following invalid workflow signal flags of the template block \"{templateName}\"that has no owner:"));
            }
            // Create connections
            LoadConnections(persistentTemplate.Connections, ports, persistentTemplate.Blocks);

            if (designTimeBlockToSerialize != null)
            {
                // Runs only after blocks, flags and connections are all in place.
                designTimeBlockToSerialize.ActOnTemplateLoaded();
            }

            return templateBlock;
        }

        /// <summary>
        /// Loads the persistent workflow model into the design time model.
        /// </summary>
        /// <param name="model"> </param>
        /// <param name="persistentModel"></param>
        /// <returns></returns>
        public static bool LoadBlocks(IDesignTimeWorkflowModel model, PersistentWorkflowModel persistentModel)
        {
            // Ports are stored through the indexer, so a repeated block/port key overwrites the
            // earlier port instead of throwing.
            var ports = new Dictionary<PortKey, IDesignTimePort>(new PortKeyComparer());
            
            // Collects ids of template blocks. A missing-tab group whose key is one of these ids
            // is not deleted.
            var tabIds = new List<Guid>();
            // Maps each ShowTab id that matches no tab to the ids of the blocks that reference it.
            var blockIdsOnDeletedTab = new Dictionary<Guid, HashSet<Guid>>();

            // First load all blocks, and the ports of those blocks.
            for (var block = 0; block < persistentModel.Blocks.Count; block++)
            {
                var persistentBlock = persistentModel.Blocks[block];
                var currentBlock = LoadPersistentBlock(model, persistentBlock);
                if (currentBlock == null)
                {
                    continue;
                }

                for (var port = 0; port < currentBlock.Ports.Count; port++)
                {
                    var currentPort = currentBlock.Ports[port];
                    var key = new PortKey { BlockId = currentBlock.Id, PortIdentifier = currentPort.Identifier };
                    ports[key] = currentPort;
                }
                
                // Also add the ports of interchangeable inputs
                for (int i = 0; i < currentBlock.InterchangeableInputs.Count; i++)
                {
                    IDesignTimeInterchangeableInput designTimeInterchangeableInput = currentBlock.InterchangeableInputs[i];
                    if (designTimeInterchangeableInput.CurrentContentType == InterchangeableInputType.Port)
                    {
                        IDesignTimePort port = (IDesignTimePort)designTimeInterchangeableInput.CurrentContent;
                        var key = new PortKey { BlockId = currentBlock.Id, PortIdentifier = port.Identifier };
                        ports[key] = port;
                    }
                }
            }

            // Sort each block by showtab. If the showtab is not assigned to one the tabs, add it to the list after all blocks are processed
            for (var i = 0; i < model.Blocks.Count; i++)
            {
                var isAssignedToExistingTab = false;

                // Actually a template block may not have a showtab, because it does not use tabs for visualization.
                // Therefore a template block must not be handed over to a tab but one of the tabs must be set
                // as the block's showtab
                var currentDesignTimeBlock = model.Blocks[i];

                // With an empty TabList this loop does not run: the block counts as unassigned and
                // no template id is recorded.
                for (var j = 0; j < model.TabList.Count; j++)
                {
                    TemplateDesignTimeBlock templateDesignTimeBlock =
                        currentDesignTimeBlock as TemplateDesignTimeBlock;
                    if (templateDesignTimeBlock != null)
                    {
                        // A template block's id is added once for each tab visited before a match.
                        // Duplicates do not matter to the later Contains check.
                        tabIds.Add(templateDesignTimeBlock.Id);
                    }

                    if (currentDesignTimeBlock.ShowTab == model.TabList[j].TabIdentifier)
                    {
                        isAssignedToExistingTab = true;
                        break;
                    }
                }
                if (!isAssignedToExistingTab)
                {
                    HashSet<Guid> set;
                    // The first block on an unknown tab creates the set already containing its id,
                    // so continue skips the Add below.
                    if (!blockIdsOnDeletedTab.TryGetValue(currentDesignTimeBlock.ShowTab, out set))
                    {
                        set = new HashSet<Guid> { currentDesignTimeBlock.Id };
                        blockIdsOnDeletedTab.Add(currentDesignTimeBlock.ShowTab, set);
                        continue;
                    }
                    set.Add(currentDesignTimeBlock.Id);
                }
            }

            foreach (var invalidTab in blockIdsOnDeletedTab)
            {
                // Groups keyed by a template block id are kept along with their blocks.
                if (tabIds.Contains(invalidTab.Key))
                {
                    continue;
                }
                ShowFileManager.NotifyLog.ErrorFormat($"The workflow tab with Id '{invalidTab.Key}' could not be found in the project file. Project file will be cleaned up. All blocks on this tab will be deleted.");
                foreach (var orphanedBlockId in invalidTab.Value)
                {
                    // Each orphaned block is looked up, logged and removed from the model.
                    var orphanedBlock = model.FindBlockByBlockId(orphanedBlockId);
                    ShowFileManager.NotifyLog.ErrorFormat($"Block '{orphanedBlock.DisplayName}' with id '{orphanedBlock.Id}' has been deleted.");
                    model.RemoveDesignTimeBlock(orphanedBlock);

                    // Keys are collected first because removing entries while enumerating
                    // ports.Keys would throw InvalidOperationException. Once the keys are removed,
                    // flags and connections can no longer resolve to the deleted block's ports.
                    var orphanedBlockPorts = new List<PortKey>();
                    foreach (var port in ports.Keys)
                    {
                        if (port.BlockId.Equals(orphanedBlock.Id))
                        {
                            orphanedBlockPorts.Add(port);
                        }
                    }
                    for (var i = 0; i < orphanedBlockPorts.Count; i++)
                    {
                        ports.Remove(orphanedBlockPorts[i]);
                    }
                }
            }

            // Out ports found with more than one signal flag. A port with three flags is queued
            // once per flag, so it can appear here several times.
            var erroneousSignalFlagPorts = new List<IDesignTimePort>();
            // Second load all signal flags 
            for (var flag = 0; flag < persistentModel.SignalFlags.Count; flag++)
            {
                var signalFlag = LoadPersistentSignalFlag(model, persistentModel.SignalFlags[flag], ports.Values);
                if (signalFlag.OwningPort == null)
                {
                    ShowFileManager.NotifyLog.ErrorFormat($"Signal flag '{signalFlag.Name}' is invalid. No owning port. It is removed from the project.");
                    // A flag no indexed port lists is removed from the model right away.
                    model.RemoveSignalFlag(signalFlag.Id);
                    continue;
                }
                // Drops a flag whose owning port belongs to a block that is no longer in the
                // model.
                if (model.FindBlockByBlockId(signalFlag.OwningPort.Owner.Id) == null)
                {
                    ShowFileManager.NotifyLog.ErrorFormat($"Signal flag '{signalFlag.Name}' is invalid. Owning block was deleted. It is removed from the project.");
                    model.RemoveSignalFlag(signalFlag.Id);
                    continue;
                }
                // Out ports are meant to carry a single flag. Any out port with a count above 1 is
                // queued for repair.
                if (signalFlag.OwningPort != null && signalFlag.OwningPort.Direction == PortDirection.Out && (signalFlag.OwningPort.SignalFlags.Count > 1))
                {
                    erroneousSignalFlagPorts.Add(signalFlag.OwningPort);
                }
            }

            // Must run before LoadConnections, because it rewrites SignalFlagId on the persistent
            // connections that LoadConnections then uses.
            FixBrokenOutPortSignalFlagsAndConnections(erroneousSignalFlagPorts, model, persistentModel);

            // Create connections
            if (!LoadConnections(persistentModel.Connections, ports, persistentModel.Blocks))
            {
                ShowFileManager.NotifyLog.Error("Error loading workflow connections. More detailed information can be found in the log.");
            }

            return true;
        }

        /// <summary>
        /// Loads the persistent workflow block.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="source"></param>
        /// <param name="withoutTargetId">true, if the id of the block should be used instead of the target id.
        ///   This is needed when loading templates</param>
        /// <returns></returns>
        public static IDesignTimeBlock LoadPersistentBlock(IDesignTimeWorkflowModel model, PersistentWorkflowBlock source, bool withoutTargetId = false)
        {
            // Linear search of the registered block types by identifier. With no match, a null
            // type is passed to CreateDesignTimeBlock.
            IBlockType currentBlockType = null;
            foreach (var blockType in model.BlockTypes)
            {
                if (blockType.Identifier.Equals(source.Type))
                {
                    currentBlockType = blockType;
                    break;
                }
            }
            IDesignTimeBlock block = model.CreateDesignTimeBlock(currentBlockType, source.PosX, source.PosY, source.TabView, source.TargetId, source.Id, source.ScheduleMode, source.ScheduleInstance);
            // Covers both an unknown type and any other creation failure; the block's type, name
            // and id are logged.
            if (block == null)
            {
                ShowFileManager.NotifyLog.Error("Can not create Workflow Block! Type:'" + source.Type + "' Name:'" + source.DisplayName + "' Id:" + source.Id);
                return null;
            }

            // The block is already part of the model at this point, so a failed load removes it
            // again and returns null.
            if (!block.LoadPersistentBlock(source, ShowFileManager.Log, withoutTargetId))
            {
                model.RemoveDesignTimeBlock(block);
                return null;
            }
            return block;
        }

        /// <summary>
        /// Loads a persistent signal flag.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="source"></param>
        /// <param name="ports"></param>
        /// <returns></returns>
        public static ISignalFlag LoadPersistentSignalFlag(IDesignTimeWorkflowModel model, PersistentWorkflowSignalFlag source, ICollection<IDesignTimePort> ports)
        {
            // A null or empty Color selects the constructor without a color.
            var signalFlag = string.IsNullOrEmpty(source.Color) ? new SignalFlag(model, source.Id, source.Name) : new SignalFlag(model, source.Id, source.Name, new Torverex.Scripting.Compatibility.ProPhotoColor(source.Color));
            // Every port whose SignalFlags list contains the flag id is added to the flag. With no
            // such port, the flag ends up with no owning port.
            foreach (var port in ports)
            {
                if (port.SignalFlags.Contains(signalFlag.Id))
                {
                    signalFlag.AddPort(port);
                }
            }
            // The flag is added to the model even without ports; callers decide whether to remove
            // it.
            model.AddSignalFlag(signalFlag);
            return signalFlag;
        }

        /// <summary>
        /// For each queued out port: drops flags that do not exist in the saved model or have no
        /// saved connection from this port. It keeps the first remaining flag and points all saved
        /// connections from the port at it, then strips every other flag from every port carrying
        /// it.
        /// </summary>
        private static void FixBrokenOutPortSignalFlagsAndConnections(List<IDesignTimePort> erroneousSignalFlagPorts, IDesignTimeWorkflowModel model, PersistentWorkflowModel persistentModel)
        {
            var removedSignalFlagIds = new HashSet<Guid>();
            var connectionsWreakCount = 0;
            foreach (var currentPort in erroneousSignalFlagPorts)
            {
                // Iterates a copy because RemoveSignalFlag changes the port's own list.
                var currentSignalFlags = new List<Guid>(currentPort.SignalFlags);
                foreach (var currentSignalFlagId in currentSignalFlags)
                {
                    var flagExists = persistentModel.SignalFlags.Any(flag => currentSignalFlagId == flag.Id);
                    var wreakedConnection = false;

                    if (flagExists)
                    {
                        // A flag is valid on this port only if a saved connection carries that
                        // flag from this exact block and port. Example: a port with flags A and B
                        // where only A has such a connection loses B here.
                        var matchingConnection = persistentModel.Connections.Find(connection => (connection.SignalFlagId == currentSignalFlagId) && (connection.OutBlockId == currentPort.Owner.Id) && (connection.OutPortIdentifier == currentPort.Identifier));
                        var connectionExists = matchingConnection != null;
                        wreakedConnection = !connectionExists;
                    }

                    if (!flagExists || wreakedConnection)
                    {
                        var existingFlag = currentPort.GetSignalFlag(currentSignalFlagId);
                        var flagName = existingFlag != null ? "'" + existingFlag.Name + "' " : string.Empty;
                        ShowFileManager.Log.ErrorFormat($"Signal flag {flagName}with ID '{currentSignalFlagId}' on port '{currentPort.Identifier}' of block '{currentPort.Owner.Id}' is invalid. It is removed from the show.");
                        currentPort.RemoveSignalFlag(currentSignalFlagId);
                        removedSignalFlagIds.Add(currentSignalFlagId);
                    }
                }

                // Assume Ports can have one signalflag per connection. Fixxing moes all connection of an erroneous Out port to this port
                var connections = persistentModel.Connections.Where(connection => (connection.OutBlockId == currentPort.Owner.Id) && (connection.OutPortIdentifier == currentPort.Identifier)).ToList();
                // When no flag survives, the connections get Guid.Empty and SignalFlagIdSpecified
                // becomes false.
                var newSignalFlagId = Guid.Empty;
                ISignalFlag newSignalFlag = null;
                if (currentPort.SignalFlags.Count > 0)
                {
                    newSignalFlagId = currentPort.SignalFlags[0];
                    newSignalFlag = currentPort.GetSignalFlag(newSignalFlagId);
                }
                // Every saved connection leaving this port now refers to the first remaining flag.
                foreach (var connection in connections)
                {
                    connection.SignalFlagId = newSignalFlagId;
                    connection.SignalFlagIdSpecified = newSignalFlagId != Guid.Empty;
                }

                // Remove other signal flags
                var remainingSignalFlags = new List<Guid>(currentPort.SignalFlags);
                for (var i = 1; i < remainingSignalFlags.Count; i++)
                {
                    var otherSignalFlagId = remainingSignalFlags[i];
                    var otherSignalFlag = currentPort.GetSignalFlag(otherSignalFlagId);
                    var totalConnectionsWreaked = 0;
                    var newFlagName = newSignalFlag != null ? "'" + newSignalFlag.Name + "' " : string.Empty;
                    var othrFlagName = otherSignalFlag!=null ? "'" + otherSignalFlag.Name + "' " : string.Empty;

                    if (otherSignalFlag != null)
                    {
                        // ToArray takes a snapshot so that removing the flag from ports cannot
                        // disturb the enumeration.
                        foreach (var port in otherSignalFlag.Ports.ToArray())
                        {
                            ShowFileManager.Log.WarnFormat($"Workflow port connection {port.Owner.DisplayName}->{port.DisplayName} has been changed from signal flag {othrFlagName} to {newFlagName}.");
                            port.RemoveSignalFlag(otherSignalFlagId);
                            totalConnectionsWreaked++;
                            connectionsWreakCount++;
                        }
                    }
                    ShowFileManager.Log.WarnFormat($"Signal flag {othrFlagName}with ID '{otherSignalFlagId}' on port '{currentPort.Identifier}' of block '{currentPort.Owner.Id}' is superfluous and was replaced by signal flag {newFlagName}with ID {newSignalFlagId}. {totalConnectionsWreaked} are affected.");
                    removedSignalFlagIds.Add(otherSignalFlagId);
                }
            }

            // Delete removed signal flags from model
            foreach (var id in removedSignalFlagIds)
            {
                // A removed flag is deleted from the model only if no owning port remains for it.
                var signalFlag = model.GetSignalFlag(id);
                if (signalFlag != null && signalFlag.OwningPort == null)
                {
                    model.RemoveSignalFlag(id);
                }
            }

            // The user-facing summary is written once, after all ports are processed, and only if
            // something was removed.
            if (removedSignalFlagIds.Count > 0)
            {
                ShowFileManager.NotifyLog.WarnFormat($"The loaded project contained {removedSignalFlagIds.Count} erroneous Workflow signal flags. They have been removed and the connections have been restored to valid signal flags. {connectionsWreakCount} ports were affected. See the log for details.");
            }
        }

        /// <summary>
        /// Load the persistent connections into the model.
        /// </summary>
        private static bool LoadConnections(IReadOnlyList<PersistentWorkflowConnection> persistentConnections, IReadOnlyDictionary<PortKey, IDesignTimePort> ports, IList<PersistentWorkflowBlock> blocks)
        {
            // Turns false on any discarded or partly loaded connection; processing always
            // continues with the next one.
            var success = true;
            foreach (var persistentConnection in persistentConnections)
            {
                // The in port is resolved first. If it is missing, the log names both blocks using
                // the saved block list when the ids are found there.
                var key = new PortKey { BlockId = persistentConnection.InBlockId, PortIdentifier = persistentConnection.InPortIdentifier };
                IDesignTimePort inPort;
                if (!ports.TryGetValue(key, out inPort))
                {
                    var inBlockName = persistentConnection.InBlockId.ToString();
                    var inBlock = blocks.FirstOrDefault(b => b.Id == persistentConnection.InBlockId);
                    if (inBlock != null)
                    {
                        inBlockName = $"'{inBlock.DisplayName}' (type {inBlock.Type} with ID {persistentConnection.InBlockId})";
                    }
                    var outBlockName = persistentConnection.OutBlockId.ToString();
                    var outBlock = blocks.FirstOrDefault(b => b.Id == persistentConnection.OutBlockId);
                    if (outBlock != null)
                    {
                        outBlockName = $"'{outBlock.DisplayName}' (type {outBlock.Type} with ID {persistentConnection.OutBlockId})";
                    }
                    ShowFileManager.Log.Error("Workflow block " + inBlockName + " does not have an input port with identifier " + persistentConnection.InPortIdentifier + ". The connection from " + outBlockName + ", port " + persistentConnection.OutPortIdentifier + " was discarded.");
                    success = false;
                    continue;
                }
                // The same key instance is reused for the out port lookup. This works because
                // TryGetValue does not store the key.
                key.BlockId = persistentConnection.OutBlockId;
                key.PortIdentifier = persistentConnection.OutPortIdentifier;
                IDesignTimePort outPort;
                if (!ports.TryGetValue(key, out outPort))
                {
                    var outBlockName = persistentConnection.OutBlockId.ToString();
                    var outBlock = blocks.FirstOrDefault(b => b.Id == persistentConnection.OutBlockId);
                    if (outBlock != null)
                    {
                        outBlockName = $"{outBlock.DisplayName} ({outBlock.Type} block with ID {persistentConnection.OutBlockId})";
                    }
                    var inBlockName = persistentConnection.InBlockId.ToString();
                    var inBlock = blocks.FirstOrDefault(b => b.Id == persistentConnection.InBlockId);
                    if (inBlock != null)
                    {
                        inBlockName = $"{inBlock.DisplayName} ({inBlock.Type} block with ID {persistentConnection.InBlockId})";
                    }

                    ShowFileManager.Log.Error("Workflow block '" + outBlockName + "' does not have an output port with identifier " + persistentConnection.OutPortIdentifier + ". The connection to " + inBlockName + ", port " + persistentConnection.InPortIdentifier + " was discarded.");
                    success = false;
                    continue;
                }

                // Connect receives the saved flag id, which
                // FixBrokenOutPortSignalFlagsAndConnections may have rewritten.
                var connection = inPort.Connect(outPort, persistentConnection.SignalFlagId);
                if (connection == null)
                {
                    // The connection is skipped when Connect returns null.
                    ShowFileManager.Log.Error("Connection between out port \"" + outPort.Identifier + "\" and in port \"" + inPort.Identifier + "\" could not be established.");
                    success = false;
                    continue;
                }

                // The connection itself is kept even when the color fails to parse. Only its color
                // is left unset.
                if (!string.IsNullOrEmpty(persistentConnection.Color))
                {
                    try
                    {
                        connection.Color = new Torverex.Scripting.Compatibility.ProPhotoColor(persistentConnection.Color);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        // A color that cannot be parsed is logged. The remaining connections are
                        // still loaded.
                        ShowFileManager.Log.Error("Color \"" + persistentConnection.Color + "\" of the connection between out port \"" + outPort.Identifier + "\" and in port \"" + inPort.Identifier + "\" could not be parsed.", ex);
                        continue;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Has no Equals or GetHashCode override, so dictionaries keyed by it must use
        /// PortKeyComparer.
        /// </summary>
        private sealed class PortKey
        {
            public Guid BlockId;
            public string PortIdentifier;
        }

        private sealed class PortKeyComparer : IEqualityComparer<PortKey>
        {
            /// <summary>
            /// Two nulls are equal and one null against a key is not. Otherwise the block ids and
            /// identifiers are compared, the identifiers by ordinal string equality.
            /// </summary>
            public bool Equals(PortKey x, PortKey y)
            {
                if ((x == null && y != null) || (x != null && y == null))
                {
                    return false;
                }
                if (x == null)
                {
                    return true;
                }
                return x.BlockId.Equals(y.BlockId) && x.PortIdentifier.Equals(y.PortIdentifier);
            }

            public int GetHashCode(PortKey obj)
            {
                // Combines both fields by XOR, in line with the fields compared in Equals.
                return obj.BlockId.GetHashCode() ^ obj.PortIdentifier.GetHashCode();
            }
        }
    }
}
