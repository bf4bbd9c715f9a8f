/*
 * Keeps a runtime workflow model in step with a design-time workflow model, and feeds runtime
 * state back to the design-time side. Activate builds one runtime block per design-time block,
 * with its ports, interchangeable inputs and properties, and subscribes to design-time events.
 * Later changes to blocks, ports, properties, connections and inputs are then forwarded as they
 * happen. In the other direction, small nested updater objects kept in three dictionaries copy
 * runtime values, prefixes, postfixes, failure flags and block information onto the design-time
 * objects. A silent update on the design-time model triggers a full rebuild, and Dispose
 * deactivates before detaching from the model events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
	/// <summary>
	/// The runtime model holds the blocks themselves. This class holds the subscriptions and the
	/// updater objects that link each runtime block, data port and runtime property to its
	/// design-time counterpart.
	/// </summary>
	internal sealed class WorkflowRuntimeUpdater : IDisposable
	{
		/// <summary>
		/// Holds one block updater per runtime block, keyed by block Id. CreateBlock adds the entry
		/// and RemoveBlock reads it with the indexer, so removing a block that was never created
		/// here throws KeyNotFoundException. Add also throws on a duplicate Id, so the rebuild
		/// paths clear or remove the entry before a block with the same Id is created again.
		/// </summary>
		private readonly Dictionary<Guid, RuntimeToDesignTimeBlockUpdater> _designTimeUpdaters =
			new Dictionary<Guid, RuntimeToDesignTimeBlockUpdater>();

		private readonly IDesignTimeWorkflowModel _designTimeWorkflowModel;

		private readonly log4net.ILog _log = log4net.LogManager.GetLogger("Log", "Workflow Designer");

		private readonly RuntimeWorkflowModel _runtimeWorkflowModel;

		/// <summary>
		/// Keyed by the runtime data port instance, not by identifier. If a port object is replaced
		/// under the same identifier, the new instance gets its own entry, so the old one has to be
		/// unregistered first.
		/// </summary>
		private readonly Dictionary<RuntimeDataPort, RuntimeToDesignTimePortUpdater> _updateRuntimeValuesDictionary =
			new Dictionary<RuntimeDataPort, RuntimeToDesignTimePortUpdater>();

		/// <summary>
		/// Keyed by design-time property. Item1 is the runtime property whose events were
		/// subscribed, or null when none existed at registration time. Item2 is the updater those
		/// events call.
		/// </summary>
		private readonly Dictionary<IDesignTimeBlockProperty, Tuple<RuntimeBlockProperty, RuntimeToDesignTimePropertyUpdater>>
			_updateRuntimePropertiesDictionary =
				new Dictionary<IDesignTimeBlockProperty, Tuple<RuntimeBlockProperty, RuntimeToDesignTimePropertyUpdater>>();

		/// <summary>
		/// While true, CreatePort does not replay a port's connections. The silent-update rebuild
		/// sets it so that connections are made in one pass after every block exists.
		/// </summary>
		private bool _internalChange;
		/// <summary>
		/// Set by Dispose. Several entry points check it and then throw ObjectDisposedException.
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		///     Creates a new Workflow runtime model updater from a design-time workflow model.
		///     Has to be deactivated when disposed.
		/// </summary>
		/// <param name="designTimeWorkflowModel">the design-time workflow model to update from.</param>
		/// <param name="runtimeWorkflowModel">the runtime workflow model to update on.</param>
		/// <param name="active">Indicates if the updater should be active right away. Otherwise has to be activated.</param>
		public WorkflowRuntimeUpdater(IDesignTimeWorkflowModel designTimeWorkflowModel,
			RuntimeWorkflowModel runtimeWorkflowModel, bool active = true)
		{
			// IsActive must start false, or Activate would skip its work.
			_internalChange = false;
			_designTimeWorkflowModel = designTimeWorkflowModel;
			_runtimeWorkflowModel = runtimeWorkflowModel;

			IsActive = false;
			if (active)
			{
				Activate();
			}

			// The model events are subscribed even when active is false. An inactive updater
			// therefore still receives them, but the blocks-changed handler ignores them until
			// Activate runs.
			_designTimeWorkflowModel.BlocksChanged +=
				HandleDesignTimeWorkflowModelBlocksChanged;
			_designTimeWorkflowModel.SilentUpdateEnded += HandleDesignTimeWorkflowModelSilentUpdateEnded;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool isDisposing)
		{
			if (_isDisposed)
			{
				return;
			}

			// Deactivate must run before _isDisposed is set, because Deactivate throws
			// ObjectDisposedException once the flag is true. A second Dispose returns at the flag
			// check above.
			if (isDisposing)
			{
				Deactivate();

				_designTimeWorkflowModel.BlocksChanged -= HandleDesignTimeWorkflowModelBlocksChanged;
				_designTimeWorkflowModel.SilentUpdateEnded -= HandleDesignTimeWorkflowModelSilentUpdateEnded;
			}

			_isDisposed = true;
		}

		/// <summary>
		///     Is there currently a model synchronization active?
		/// </summary>
		public bool IsActive { get; private set; }

		/// <summary>
		///     Starts synchronization of runtime model with the design-time model.
		/// </summary>
		public void Activate()
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			// A repeated call while active does nothing. Blocks are handled in list order:
			// design-time handlers are attached, then the runtime block is created and filled with
			// ports, inputs and properties. CreatePort replays connections, so a connection to a
			// block later in the list fails at first and is logged. It is made when the later
			// block's port replays the same connection.
			if (!IsActive)
			{
				int i;
				for (i = 0; i < _designTimeWorkflowModel.Blocks.Count; i++)
				{
					IDesignTimeBlock designTimeBlock = _designTimeWorkflowModel.Blocks[i];
					RegisterBlockEventHandlers(designTimeBlock);

					// Initialize non-update blocks
					NotifyInitialized notifyInitialized = new NotifyInitialized();

					// notifyInitialized is handed to the runtime model's Create. Any callback
					// registered through it is held until CallNotifyInitialized below, after
					// ports, inputs and properties are in place.
					RuntimeBlock runtimeBlock = CreateBlock(designTimeBlock, notifyInitialized);
					if (runtimeBlock != null)
					{
						AddPortsToRuntimeBlock(runtimeBlock, designTimeBlock.Ports);
						AddInputsToRuntimeBlock(runtimeBlock, designTimeBlock.InterchangeableInputs);
						AddPropertiesToRuntimeBlock(runtimeBlock, designTimeBlock.Properties);
					}

					// This call also runs when creation failed; with no callback set it does
					// nothing.
					notifyInitialized.CallNotifyInitialized();
				}

				IsActive = true;
			}
		}

		/// <summary>
		///     Stops synchronization of runtime model with the design-time model.
		/// </summary>
		public void Deactivate()
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			if (IsActive)
			{
				// RemoveBlock takes each block out of the runtime model, so the loop runs over a
				// copy of the Blocks map rather than the live one.
				Dictionary<Guid, RuntimeBlock> runtimeBlocks = new Dictionary<Guid, RuntimeBlock>(_runtimeWorkflowModel.Blocks);

				foreach (KeyValuePair<Guid, RuntimeBlock> runtimeBlockPair in runtimeBlocks)
				{
					// A runtime block whose design-time block is gone is still removed; only the
					// design-time unsubscribe is skipped.
					IDesignTimeBlock designTimeBlock = _designTimeWorkflowModel.FindBlockByBlockId(runtimeBlockPair.Key);

					if (designTimeBlock != null)
					{
						UnRegisterBlockEventHandlers(designTimeBlock);
					}

					RemoveBlock(runtimeBlockPair.Value);
				}

				IsActive = false;
			}
		}

		private void RemoveBlock(RuntimeBlock block)
		{
			// Detaches the runtime-to-design-time data port updaters first, then the block
			// updater's handlers, including the time-trigger handler for both time block types.
			// The block is removed from the runtime model last.
			UnregisterPortEventHandlers(block.Ports);

			// This indexer needs the entry that CreateBlock made for this Id.
			RuntimeToDesignTimeBlockUpdater runtimeToDesignTimeUpdater = _designTimeUpdaters[block.Id];
			_designTimeUpdaters.Remove(block.Id);
			block.CalculationFailedChanged -= runtimeToDesignTimeUpdater.HandleCalculationFailedChanged;
			block.BlockInformationChanged -= runtimeToDesignTimeUpdater.HandleBlockInformationChanged;

			// Both type checks run, and each detaches the same NextTimeTriggerChanged handler of
			// the block's updater.
			TimeTriggerRuntimeBlock timeTriggerRuntimeBlock = block as TimeTriggerRuntimeBlock;
			if (timeTriggerRuntimeBlock != null)
			{
				timeTriggerRuntimeBlock.NextTimeTriggerChanged -= runtimeToDesignTimeUpdater.NextTimeTriggerChanged;
			}

			TimeConditionRuntimeBlock timeConditionRuntimeBlock = block as TimeConditionRuntimeBlock;
			if (timeConditionRuntimeBlock != null)
			{
				timeConditionRuntimeBlock.NextTimeTriggerChanged -= runtimeToDesignTimeUpdater.NextTimeTriggerChanged;
			}

			_runtimeWorkflowModel.Remove(block);
		}

		private void RemoveCorrespondingRuntimeBlock(IDesignTimeBlock designTimeBlock)
		{
			// Design-time handlers are detached even when no runtime block exists for the Id, as
			// happens when creation failed. In that case TryGetValue leaves block null and nothing
			// else is done.
			UnRegisterBlockEventHandlers(designTimeBlock);

			_runtimeWorkflowModel.Blocks.TryGetValue(designTimeBlock.Id, out RuntimeBlock block);
			if (block != null)
			{
				// Remove
				RemoveBlock(block);
			}
		}

		/// <summary>
		/// Returns null for a null design-time block, or when the runtime model cannot create the
		/// type. The second case is logged, and no updater is stored for it.
		/// </summary>
		private RuntimeBlock CreateBlock(IDesignTimeBlock designTimeBlock, INotifyInitialized notifyInitialized)
		{
			if (designTimeBlock == null)
			{
				return null;
			}

			// The runtime block gets the design-time block's Id, which is how either side finds
			// the other throughout this class.
			RuntimeBlock block = _runtimeWorkflowModel.Create(notifyInitialized, designTimeBlock.Type, designTimeBlock.Id,
				designTimeBlock.SecurityToken, designTimeBlock.ScheduleMode, designTimeBlock.CollaborationInstance);

			if (block == null)
			{
				// Failed to create type
				_log.DebugFormat("Failed to create runtime block for design time block: Id: {0}; DisplayName: {1}",
					designTimeBlock.Id, designTimeBlock.DisplayName);
			}
			else
			{
				block.DisplayName = designTimeBlock.DisplayName;
			}

			// The updater is built before the null check, but it is only stored and wired when a
			// block exists.
			RuntimeToDesignTimeBlockUpdater runtimeToDesignTimeUpdater =
				new RuntimeToDesignTimeBlockUpdater(designTimeBlock);
			if (block != null)
			{
				//Update security token
				foreach (IDesignTimePort port in designTimeBlock.Ports)
				{
					// Design-time ports with no runtime port under the same identifier are
					// skipped.
					RuntimePort runtimePort = block.GetPortById(port.Identifier);
					runtimePort?.ShareAttributesWith(port);
				}

				_designTimeUpdaters.Add(block.Id, runtimeToDesignTimeUpdater);
				// Each -= before += does nothing unless the handler is already attached, and
				// either way it leaves exactly one subscription. The same pattern recurs in the
				// registration methods below.
				block.CalculationFailedChanged -= runtimeToDesignTimeUpdater.HandleCalculationFailedChanged;
				block.BlockInformationChanged -= runtimeToDesignTimeUpdater.HandleBlockInformationChanged;
				block.CalculationFailedChanged += runtimeToDesignTimeUpdater.HandleCalculationFailedChanged;
				block.BlockInformationChanged += runtimeToDesignTimeUpdater.HandleBlockInformationChanged;

				TimeTriggerRuntimeBlock timeTriggerRuntimeBlock = block as TimeTriggerRuntimeBlock;
				if (timeTriggerRuntimeBlock != null)
				{
					timeTriggerRuntimeBlock.NextTimeTriggerChanged -= runtimeToDesignTimeUpdater.NextTimeTriggerChanged;
					timeTriggerRuntimeBlock.NextTimeTriggerChanged += runtimeToDesignTimeUpdater.NextTimeTriggerChanged;
				}

				TimeConditionRuntimeBlock timeConditionRuntimeBlock = block as TimeConditionRuntimeBlock;
				if (timeConditionRuntimeBlock != null)
				{
					timeConditionRuntimeBlock.NextTimeTriggerChanged -= runtimeToDesignTimeUpdater.NextTimeTriggerChanged;
					timeConditionRuntimeBlock.NextTimeTriggerChanged += runtimeToDesignTimeUpdater.NextTimeTriggerChanged;
				}
			}

			return block;
		}

		/// <summary>
		/// Creates the runtime counterpart of a design-time port. Ports with a dynamic descriptor
		/// are created from the data port's current type, others by descriptor and identifier. The
		/// design-time attributes are used when they form an IPortAttribute array, otherwise the
		/// descriptor's defaults. Data ports then get their current mode and the new runtime port
		/// gets a value updater. Unless _internalChange is set, the port's existing connections are
		/// replayed through OnPortsConnected.
		/// </summary>
		private void CreatePort(RuntimeBlock runtimeBlock, IDesignTimePort port)
		{
			DynamicPortDescriptor portDescriptor = port.PortDescriptor as DynamicPortDescriptor;
			if (portDescriptor != null)
			{
				// The cast to IDesignTimeDataPort assumes every port with a dynamic descriptor is
				// a data port.
				runtimeBlock.CreatePort(((IDesignTimeDataPort)port).CurrentDataType, portDescriptor,
					(port.Attributes as IPortAttribute[]) ?? portDescriptor.Attributes);
			}
			else
			{
				runtimeBlock.CreatePort(port.PortDescriptor, port.Identifier,
					(port.Attributes as IPortAttribute[]) ?? port.PortDescriptor.Attributes);
			}

			IDesignTimeDataPort designTimeDataPort = port as IDesignTimeDataPort;
			if (designTimeDataPort != null)
			{
				runtimeBlock.ChangePortMode(port.Identifier, designTimeDataPort.CurrentPortMode);
			}

			RuntimePort createdPort = runtimeBlock.GetPortById(port.Identifier);
			if (createdPort != null)
			{
				// Only data ports get an updater; for other port kinds this call does nothing.
				RegisterPortEventHandlers(new List<RuntimePort>(new[] { createdPort }));
			}

			if (!_internalChange)
			{
				// A connection appears in the lists of both its ports. OnPortsConnected checks
				// ExistsConnection, so replaying it from the second port does not connect twice.
				for (int i = 0; i < port.Connections.Count; i++)
				{
					OnPortsConnected(port.Connections[i]);
				}
			}
		}

		/// <summary>
		/// The runtime handlers are detached while the port can still be found by identifier,
		/// before RemovePort takes it off the block.
		/// </summary>
		private void RemovePort(RuntimeBlock runtimeBlock, IDesignTimePort port)
		{
			RuntimePort runtimePort = runtimeBlock.GetPortById(port.Identifier);
			if (runtimePort != null)
			{
				UnregisterPortEventHandlers(new List<RuntimePort>(new[] { runtimePort }));
			}

			runtimeBlock.RemovePort(port.PortDescriptor);
		}

		/// <summary>
		/// Subscribes to every block-level design-time event, then to the block's properties, ports
		/// and interchangeable inputs. Handlers are removed before being added, so repeated calls
		/// from the add and transaction paths leave one subscription per event. The runtime block
		/// may not exist yet when this runs, so property registration finds no runtime property.
		/// The later AddPropertiesToRuntimeBlock call registers again and replaces that entry.
		/// </summary>
		private void RegisterBlockEventHandlers(IDesignTimeBlock designTimeBlock)
		{
			designTimeBlock.PropertiesChanged -= HandleDesignTimeBlockPropertiesChanged;
			designTimeBlock.PortsChanged -= HandleDesignTimeBlockPortsChanged;
			designTimeBlock.InterchangeableInputsChanged -= HandleDesignTimeBlockInterchangeableInputsChanged;
			designTimeBlock.TargetIdChanged -= HandleDesignTimeBlockTargetIdChanged;
			designTimeBlock.IsTargetValidChanged -= HandleDesignTimeBlockIsTargetValidChanged;
			designTimeBlock.ScheduleModeChanged -= HandleDesignTimeBlockScheduleModeChanged;
			designTimeBlock.CollaborationInstanceChanged -= HandleDesignTimeBlockScheduleInstanceChanged;
			designTimeBlock.DisplayNameChanged -= HandleDesignTimeBlockDisplayNameChanged;
			designTimeBlock.UpdateTransactionChanged -= HandleUpdateTransactionChanged;

			designTimeBlock.PropertiesChanged += HandleDesignTimeBlockPropertiesChanged;
			designTimeBlock.PortsChanged += HandleDesignTimeBlockPortsChanged;
			designTimeBlock.InterchangeableInputsChanged +=
				HandleDesignTimeBlockInterchangeableInputsChanged;
			designTimeBlock.TargetIdChanged += HandleDesignTimeBlockTargetIdChanged;
			designTimeBlock.IsTargetValidChanged += HandleDesignTimeBlockIsTargetValidChanged;
			designTimeBlock.ScheduleModeChanged += HandleDesignTimeBlockScheduleModeChanged;
			designTimeBlock.CollaborationInstanceChanged += HandleDesignTimeBlockScheduleInstanceChanged;
			designTimeBlock.DisplayNameChanged += HandleDesignTimeBlockDisplayNameChanged;
			designTimeBlock.UpdateTransactionChanged += HandleUpdateTransactionChanged;

			RegisterPropertyEventHandlers(designTimeBlock.Properties);
			RegisterPortEventHandlers(designTimeBlock.Ports);
			RegisterInputEventHandlers(designTimeBlock.InterchangeableInputs);
		}

		/// <summary>
		/// Like the other simple value handlers, this looks up the runtime block by the sender's Id
		/// and copies the new value. A sender of another type, or a missing runtime block, is
		/// ignored.
		/// </summary>
		private void HandleDesignTimeBlockDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
		{
			IDesignTimeBlock design = sender as IDesignTimeBlock;
			if (design != null)
			{
				RuntimeBlock block = _runtimeWorkflowModel.FindBlock(design.Id);
				if (block != null)
				{
					block.DisplayName = e.NewValue;
				}
			}
		}

		/// <summary>
		/// The design-time CollaborationInstance value is stored as the runtime block's
		/// ScheduleInstance.
		/// </summary>
		private void HandleDesignTimeBlockScheduleInstanceChanged(object sender, ValueChangedEventArgs<Guid> e)
		{
			IDesignTimeBlock design = sender as IDesignTimeBlock;
			if (design != null)
			{
				RuntimeBlock block = _runtimeWorkflowModel.FindBlock(design.Id);
				if (block != null)
				{
					block.ScheduleInstance = e.NewValue;
				}
			}
		}

		private void HandleDesignTimeBlockScheduleModeChanged(object sender,
			ValueChangedEventArgs<WorkflowScheduleModes> e)
		{
			IDesignTimeBlock design = sender as IDesignTimeBlock;

			if (design != null)
			{
				RuntimeBlock block = _runtimeWorkflowModel.FindBlock(design.Id);
				if (block != null)
				{
					block.ScheduleMode = e.NewValue;
				}
			}
		}

		/// <summary>
		/// Mirrors RegisterBlockEventHandlers, except that UpdateTransactionChanged stays attached.
		/// HandleUpdateTransactionChanged calls this method when a transaction starts and still
		/// needs the event that ends it.
		/// </summary>
		private void UnRegisterBlockEventHandlers(IDesignTimeBlock designTimeBlock)
		{
			designTimeBlock.PropertiesChanged -= HandleDesignTimeBlockPropertiesChanged;
			designTimeBlock.PortsChanged -= HandleDesignTimeBlockPortsChanged;
			designTimeBlock.InterchangeableInputsChanged -= HandleDesignTimeBlockInterchangeableInputsChanged;
			designTimeBlock.TargetIdChanged -= HandleDesignTimeBlockTargetIdChanged;
			designTimeBlock.IsTargetValidChanged -= HandleDesignTimeBlockIsTargetValidChanged;
			designTimeBlock.DisplayNameChanged -= HandleDesignTimeBlockDisplayNameChanged;
			designTimeBlock.ScheduleModeChanged -= HandleDesignTimeBlockScheduleModeChanged;
			designTimeBlock.CollaborationInstanceChanged -= HandleDesignTimeBlockScheduleInstanceChanged;

			UnregisterPropertyEventHandlers(designTimeBlock.Properties);
			UnregisterPortEventHandlers(designTimeBlock.Ports);
			UnregisterInputEventHandlers(designTimeBlock.InterchangeableInputs);
		}

		/// <summary>
		/// Throws after Dispose and ignores changes while inactive. Only Add and Remove are
		/// handled; other actions are logged. The silent-update rebuild and the transaction handler
		/// also call this method directly with a synthesized Add, whose sender is not read.
		/// </summary>
		private void HandleDesignTimeWorkflowModelBlocksChanged(object sender,
			ListChangedEventArgs<IDesignTimeBlock> e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			if (IsActive)
			{
				switch (e.Action)
				{
					case ListAction.Add:
						for (int i = 0; i < e.NewItems.Count; i++)
						{
							IDesignTimeBlock designTimeBlock = e.NewItems[i];

							// Handlers go on before the runtime block exists, so that block-level
							// events raised from here on are already seen.
							RegisterBlockEventHandlers(designTimeBlock);

							// Create block but disable notifications their execution, until the data port connections are created (if there are any)
							NotifyInitialized notifyInitialized = new NotifyInitialized();
							RuntimeBlock runtimeBlock = CreateBlock(designTimeBlock, notifyInitialized);

							if (runtimeBlock != null)
							{
								// check if we have ports that does not belong to this design time block, i.e. have been created as interchangeable inputs set to port
								// this must be done here as well as when changing interchangeable inputs to make it work for subflows
								for (int j = runtimeBlock.Ports.Count - 1; j >= 0; j--)
								{
									RuntimePort runtimePort = runtimeBlock.Ports[j];
									// A runtime port is kept when the design-time block has it
									// directly, or has an interchangeable input with the same
									// identifier.
									IDesignTimePort designTimePort = designTimeBlock.GetPort(runtimePort.PortDescriptor);
									IDesignTimeInterchangeableInput input =
										designTimeBlock.FindInputByIdentifier(runtimePort.Identifier);
									if (designTimePort == null && input == null)
									{
										runtimeBlock.RemovePort(runtimePort.PortDescriptor);
									}
									else if (runtimePort.PortDescriptor.PortClass == PortClass.DataPort)
									{
										// Kept data ports take the current design-time data type.
										// For an input-backed port the type comes from the input's
										// current content, which the cast assumes is a data port.
										RuntimeDataPort runtimeDataPort = (RuntimeDataPort)runtimePort;
										IDesignTimeDataPort designTimeDataPort;

										if (designTimePort != null)
										{
											designTimeDataPort =
												(IDesignTimeDataPort)designTimePort;
										}
										else
										{
											designTimeDataPort =
												(IDesignTimeDataPort)input.CurrentContent;
										}

										if (designTimeDataPort.CurrentDataType !=
											runtimeDataPort.DataType)
										{
											// The descriptor cast assumes that a port whose type
											// can differ has a dynamic descriptor.
											runtimeBlock.ChangePortDataType(designTimeDataPort.CurrentDataType,
												(DynamicPortDescriptor)runtimePort.PortDescriptor);
										}
									}
								}

								// check if we have properties that does not belong to this design time block, i.e. have been created as interchangeable inputs
								// this must be done here as well as when changing interchangeable inputs to make it work for subflows
								for (int j = runtimeBlock.Properties.Count - 1; j >= 0; j--)
								{
									RuntimeBlockProperty runtimeProperty = runtimeBlock.Properties[j];
									IDesignTimeBlockProperty designTimeProperty =
										designTimeBlock.GetProperty(runtimeProperty.Descriptor);
									IDesignTimeInterchangeableInput input =
										designTimeBlock.FindInputByIdentifier(runtimeProperty.Identifier);
									if (designTimeProperty == null && input == null)
									{
										runtimeBlock.RemoveProperty(runtimeProperty.Descriptor);
									}
									else if (designTimeProperty != null &&
											 designTimeProperty.CurrentDataType !=
											 runtimeProperty.Descriptor.Type)
									{
										runtimeBlock.RemoveProperty(runtimeProperty.Descriptor);
									}
								}

								// Ports, inputs and properties are added in the same order
								// Activate uses. The deferred initialization callback runs only
								// after all three.
								AddPortsToRuntimeBlock(runtimeBlock, designTimeBlock.Ports);
								AddInputsToRuntimeBlock(runtimeBlock, designTimeBlock.InterchangeableInputs);
								AddPropertiesToRuntimeBlock(runtimeBlock, designTimeBlock.Properties);

								notifyInitialized.CallNotifyInitialized();
							}
						}

						break;

					case ListAction.Remove:
						// Each removed design-time block is detached, and its runtime block, if
						// any, is removed.
						for (int i = 0; i < e.OldItems.Count; i++)
						{
							RemoveCorrespondingRuntimeBlock(e.OldItems[i]);
						}

						break;

					default:
						_log.Debug("Invalid action in OnBlocksChanged: " + e.Action);
						break;
				}
			}
		}

		/// <summary>
		/// Content-change handlers are moved from the removed inputs to the added ones before the
		/// runtime block is updated. A Replace event carries both lists and so does both steps.
		/// </summary>
		private void HandleDesignTimeBlockInterchangeableInputsChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			if (e.OldItems != null)
			{
				for (int i = 0; i < e.OldItems.Count; i++)
				{
					((IDesignTimeInterchangeableInput)e.OldItems[i]).CurrentContentChanged -=
						HandleInputCurrentContentChanged;
				}
			}

			if (e.NewItems != null)
			{
				for (int i = 0; i < e.NewItems.Count; i++)
				{
					((IDesignTimeInterchangeableInput)e.NewItems[i]).CurrentContentChanged +=
						HandleInputCurrentContentChanged;
				}
			}

			OnBlockContentChanged(sender, e,
				(block, inputs) => AddInputsToRuntimeBlock(block, inputs),
				(block, inputs) => RemoveInputsFromRuntimeBlock(block, inputs));
		}

		/// <summary>
		/// Copies the new target id to the runtime block found by the sender's Id.
		/// </summary>
		private void HandleDesignTimeBlockTargetIdChanged(object sender, ValueChangedEventArgs<string> e)
		{
			IDesignTimeBlock designTimeBlock = sender as IDesignTimeBlock;

			if (designTimeBlock != null)
			{
				RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimeBlock.Id);
				if (runtimeBlock != null)
				{
					runtimeBlock.TargetId = e.NewValue;
				}
			}
		}

		/// <summary>
		/// Copies the target validity flag to the runtime block found by the sender's Id.
		/// </summary>
		private void HandleDesignTimeBlockIsTargetValidChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			IDesignTimeBlock designTimeBlock = sender as IDesignTimeBlock;

			if (designTimeBlock != null)
			{
				RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimeBlock.Id);
				if (runtimeBlock != null)
				{
					runtimeBlock.IsTargetValid = e.NewValue;
				}
			}
		}

		/// <summary>
		/// Uses the shared dispatcher with the port add and remove methods.
		/// </summary>
		private void HandleDesignTimeBlockPortsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			OnBlockContentChanged(sender, e,
				(block, inputs) => AddPortsToRuntimeBlock(block, inputs),
				(block, inputs) => RemovePortsFromRuntimeBlock(block, inputs));
		}

		/// <summary>
		/// Uses the shared dispatcher with the property add and remove methods.
		/// </summary>
		private void HandleDesignTimeBlockPropertiesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			OnBlockContentChanged(sender, e,
				(block, inputs) => AddPropertiesToRuntimeBlock(block, inputs),
				(block, inputs) => RemovePropertiesFromRuntimeBlock(block, inputs));
		}

		/// <summary>
		/// Shared dispatcher for the ports, properties and interchangeable-inputs collections. It
		/// finds the runtime block by the sender's Id, passes OldItems to the remove delegate and
		/// NewItems to the add delegate. Replace removes before adding, so a replacement with the
		/// same identifier does not meet its old runtime counterpart. Move and Reset are only
		/// logged, with the type of the first new item, else the first old item, or Unknown when
		/// both lists are null or empty.
		/// </summary>
		private void OnBlockContentChanged(object sender, NotifyCollectionChangedEventArgs e,
			Action<RuntimeBlock, IList> addFunction, Action<RuntimeBlock, IList> removeFunction)
		{
			// Find the design time block
			IDesignTimeBlock designTimeBlock = sender as IDesignTimeBlock;

			if (designTimeBlock != null)
			{
				// Find the runtime block
				RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimeBlock.Id);

				if (runtimeBlock != null)
				{
					switch (e.Action)
					{
						case NotifyCollectionChangedAction.Add:
							addFunction(runtimeBlock, e.NewItems);
							break;

						case NotifyCollectionChangedAction.Remove:
							removeFunction(runtimeBlock, e.OldItems);
							break;

						case NotifyCollectionChangedAction.Replace:
							removeFunction(runtimeBlock, e.OldItems);
							addFunction(runtimeBlock, e.NewItems);
							break;

						default:
							string itemName = "Unknown";
							if (e.NewItems != null && e.NewItems.Count > 0)
							{
								itemName = e.NewItems[0].GetType().Name;
							}
							else if (e.OldItems != null && e.OldItems.Count > 0)
							{
								itemName = e.OldItems[0].GetType().Name;
							}

							_log.Debug("Invalid action in OnBlockContentChanged: " + e.Action + " for type: " + itemName);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Entries that are not interchangeable inputs, or whose content is neither a port nor a
		/// property, are skipped. Port content goes through CreatePort and gets design-time port
		/// handlers. Property content is created from its descriptor, given the design-time value
		/// when creation returns a property, and registered for property events.
		/// </summary>
		private void AddInputsToRuntimeBlock(RuntimeBlock runtimeBlock, IList inputList)
		{
			for (int i = 0; i < inputList.Count; i++)
			{
				IDesignTimeInterchangeableInput input = inputList[i] as IDesignTimeInterchangeableInput;

				if (input != null)
				{
					if (input.CurrentContentType == InterchangeableInputType.Port)
					{
						IDesignTimePort port = (IDesignTimePort)input.CurrentContent;
						CreatePort(runtimeBlock, port);

						RegisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
					}
					else if (input.CurrentContentType == InterchangeableInputType.Property)
					{
						IDesignTimeBlockProperty property = (IDesignTimeBlockProperty)input.CurrentContent;
						RuntimeBlockProperty runtimeProperty = runtimeBlock.CreateProperty(property.Descriptor);
						if (runtimeProperty != null)
						{
							runtimeProperty.UpdatePropertyFromDesignTime(property);
						}

						RegisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(
							new[] { (IDesignTimeBlockProperty)input.CurrentContent }));
					}
				}
			}
		}

		/// <summary>
		/// Handlers on both sides are detached before the runtime port or property is removed, so
		/// no updater stays subscribed to a removed runtime object.
		/// </summary>
		private void RemoveInputsFromRuntimeBlock(RuntimeBlock runtimeBlock, IList inputList)
		{
			for (int i = 0; i < inputList.Count; i++)
			{
				IDesignTimeInterchangeableInput input = inputList[i] as IDesignTimeInterchangeableInput;

				if (input != null)
				{
					if (input.CurrentContentType == InterchangeableInputType.Port)
					{
						IDesignTimePort port = (IDesignTimePort)input.CurrentContent;

						UnregisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
						RuntimePort runtimePort = runtimeBlock.GetPortById(port.Identifier);
						if (runtimePort != null)
						{
							UnregisterPortEventHandlers(new List<RuntimePort>(new[] { runtimePort }));
						}

						runtimeBlock.RemovePort(((IDesignTimePort)input.CurrentContent).PortDescriptor);
					}
					else if (input.CurrentContentType == InterchangeableInputType.Property)
					{
						UnregisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(
							new[] { (IDesignTimeBlockProperty)input.CurrentContent }));

						runtimeBlock.RemoveProperty(((IDesignTimeBlockProperty)input.CurrentContent).Descriptor);
					}
				}
			}
		}

		/// <summary>
		/// Non-port entries are skipped. CreatePort also attaches the runtime updater, so each
		/// added port is linked in both directions.
		/// </summary>
		private void AddPortsToRuntimeBlock(RuntimeBlock runtimeBlock, IList inputList)
		{
			for (int i = 0; i < inputList.Count; i++)
			{
				IDesignTimePort port = inputList[i] as IDesignTimePort;

				if (port != null)
				{
					CreatePort(runtimeBlock, port);

					RegisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
				}
			}
		}

		/// <summary>
		/// The runtime port is looked up before removal, because once RemovePort has run it can no
		/// longer be found by identifier to detach its updater.
		/// </summary>
		private void RemovePortsFromRuntimeBlock(RuntimeBlock runtimeBlock, IList inputList)
		{
			for (int i = 0; i < inputList.Count; i++)
			{
				IDesignTimePort port = inputList[i] as IDesignTimePort;

				if (port != null)
				{
					RuntimePort runtimePort = runtimeBlock.GetPortById(port.Identifier);
					if (runtimePort != null)
					{
						UnregisterPortEventHandlers(new List<RuntimePort>(new[] { runtimePort }));
					}

					runtimeBlock.RemovePort(port.PortDescriptor);

					UnregisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
				}
			}
		}


		/// <summary>
		/// Registration runs after creation, so that the runtime property, when one is returned,
		/// has its events subscribed and its entry stored.
		/// </summary>
		private void AddPropertiesToRuntimeBlock(RuntimeBlock runtimeBlock, IList inputList)
		{
			for (int i = 0; i < inputList.Count; i++)
			{
				IDesignTimeBlockProperty property = inputList[i] as IDesignTimeBlockProperty;

				if (property != null)
				{
					RuntimeBlockProperty runtimeProperty = runtimeBlock.CreateProperty(property.Descriptor);
					if (runtimeProperty != null)
					{
						runtimeProperty.UpdatePropertyFromDesignTime(property);
					}

					RegisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(new[] { property }));
				}
			}
		}

		/// <summary>
		/// Non-property entries are skipped; the runtime property is removed before its handlers
		/// are detached and its updater disposed.
		/// </summary>
		private void RemovePropertiesFromRuntimeBlock(RuntimeBlock runtimeBlock, IList inputList)
		{
			for (int i = 0; i < inputList.Count; i++)
			{
				IDesignTimeBlockProperty property = inputList[i] as IDesignTimeBlockProperty;

				if (property != null)
				{
					runtimeBlock.RemoveProperty(property.Descriptor);
					UnregisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(new[] { property }));
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole runtime model after a silent update. The runtime model and block
		/// updater map are cleared, and every design-time block is replayed as one Add with
		/// _internalChange set, so no connections are attempted while blocks are still missing.
		/// Every port's connections are then replayed once all blocks exist. Blocks are only
		/// recreated while IsActive, because the Add handler checks it. FireModelUpdateEnded is
		/// raised last.
		/// </summary>
		private void HandleDesignTimeWorkflowModelSilentUpdateEnded(
			object sender, EventArgs e)
		{
			_runtimeWorkflowModel.Clear();
			_designTimeUpdaters.Clear();
			_internalChange = true;
			HandleDesignTimeWorkflowModelBlocksChanged(_designTimeWorkflowModel,
				new ListChangedEventArgs<IDesignTimeBlock>(null,
					_designTimeWorkflowModel.Blocks, ListAction.Add));
			_internalChange = false;

			// Ports held by interchangeable inputs are not in block.Ports, so their connections
			// are replayed in a second inner loop. Each connection is reached from both of its
			// ends, and ExistsConnection makes the second visit a no-op.
			for (int i = 0; i < _designTimeWorkflowModel.Blocks.Count; i++)
			{
				IDesignTimeBlock block = _designTimeWorkflowModel.Blocks[i];

				for (int j = 0; j < block.Ports.Count; j++)
				{
					IDesignTimePort port = block.Ports[j];
					HandlePortConnectionsChanged(port,
						new ListChangedEventArgs<IDesignTimeConnection>(null, port.Connections,
							ListAction.Add));
				}

				for (int j = 0; j < block.InterchangeableInputs.Count; j++)
				{
					IDesignTimePort port = block.InterchangeableInputs[j].CurrentContent as IDesignTimePort;
					if (port != null)
					{
						HandlePortConnectionsChanged(port,
							new ListChangedEventArgs<IDesignTimeConnection>(null, port.Connections,
								ListAction.Add));
					}
				}
			}

			_runtimeWorkflowModel.FireModelUpdateEnded();
		}

		/// <summary>
		/// A true value starts a transaction: the runtime block is marked, and the design-time
		/// handlers are detached so edits made during it are not forwarded one by one. A false
		/// value ends it: the runtime block is removed and rebuilt from the current design-time
		/// block through the Add path, so all edits from the transaction arrive together.
		/// </summary>
		private void HandleUpdateTransactionChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			DesignTimeBlock designTimeBlock = (DesignTimeBlock)sender;
			if (designTimeBlock == null)
			{
				_log.Error("sender is not a DesignTimeBlock as it seems");
				return;
			}

			RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimeBlock.Id);
			if (runtimeBlock == null)
			{
				_log.Error("Could not find RuntimeBlock with given ID");
				return;
			}

			bool lockingForTransaction = e.NewValue;
			if (lockingForTransaction)
			{
				runtimeBlock.TransActionInProgress = true;

				//we needed to pause event handling for ports, properties and such, to avoid sending information
				//before the new block has been constructed
				UnRegisterBlockEventHandlers(designTimeBlock);
				return;
			}

			//We remove runtime block, and resuscitate model map
			RemoveBlock(runtimeBlock);
			// The Add path also registers the block's handlers, and the remove-then-add pattern
			// keeps the following RegisterBlockEventHandlers call from adding a second
			// subscription.
			HandleDesignTimeWorkflowModelBlocksChanged(this,
				new ListChangedEventArgs<IDesignTimeBlock>(null,
					new List<IDesignTimeBlock> { designTimeBlock }, ListAction.Add));

			RegisterBlockEventHandlers(designTimeBlock);
			runtimeBlock.TransActionInProgress = false;
		}

		/// <summary>
		/// Subscribes to each input's content changes and to the port or property it currently
		/// holds. That way both content swaps and value events reach this class.
		/// </summary>
		private void RegisterInputEventHandlers(IList<IDesignTimeInterchangeableInput> inputs)
		{
			for (int i = 0; i < inputs.Count; i++)
			{
				IDesignTimeInterchangeableInput input = inputs[i];

				input.CurrentContentChanged -= HandleInputCurrentContentChanged;
				input.CurrentContentChanged += HandleInputCurrentContentChanged;

				if (input.CurrentContentType == InterchangeableInputType.Port)
				{
					IDesignTimePort port = (IDesignTimePort)input.CurrentContent;
					RegisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
				}
				else if (input.CurrentContentType == InterchangeableInputType.Property)
				{
					IDesignTimeBlockProperty property = (IDesignTimeBlockProperty)input.CurrentContent;
					RegisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(new[] { property }));
				}
			}
		}

		/// <summary>
		/// Mirrors RegisterInputEventHandlers for the content currently held by each input.
		/// </summary>
		private void UnregisterInputEventHandlers(IList<IDesignTimeInterchangeableInput> inputs)
		{
			for (int i = 0; i < inputs.Count; i++)
			{
				IDesignTimeInterchangeableInput input = inputs[i];

				input.CurrentContentChanged -= HandleInputCurrentContentChanged;

				if (input.CurrentContentType == InterchangeableInputType.Port)
				{
					IDesignTimePort port = (IDesignTimePort)input.CurrentContent;
					UnregisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
				}
				else if (input.CurrentContentType == InterchangeableInputType.Property)
				{
					IDesignTimeBlockProperty property = (IDesignTimeBlockProperty)input.CurrentContent;
					UnregisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(new[] { property }));
				}
			}
		}

		/// <summary>
		/// Swaps the runtime port or property of an input whose content changed, then moves the
		/// design-time handlers from the old content to the new. The runtime block is found through
		/// the new content's owner. A failed runtime swap is logged, but the handlers are still
		/// moved. When the new content type is not Port, the new value is treated as a property.
		/// </summary>
		private void HandleInputCurrentContentChanged(object sender,
			ValueChangedEventArgs<IInterchangeableInputContent> e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			IDesignTimeInterchangeableInput input = sender as IDesignTimeInterchangeableInput;

			if (input != null)
			{
				RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(input.CurrentContent.Owner.Id);

				if (runtimeBlock != null)
				{
					if (!ChangeInterchangeableInputContent(runtimeBlock, e.OldValue, e.NewValue))
					{
						_log.DebugFormat(
							"Failed to change input type for Block:{0} Input:{1} from:{2} to:{3}",
							runtimeBlock.Id, input.Identifier, e.OldValue, e.NewValue);
					}
				}

				IDesignTimePort oldPort = e.OldValue as IDesignTimePort;
				IDesignTimeBlockProperty oldProperty;
				IDesignTimePort newPort;

				if (oldPort != null)
				{
					newPort = oldPort;
					UnregisterPortEventHandlers(new List<IDesignTimePort>(new[] { newPort }));
				}
				else
				{
					oldProperty = e.OldValue as IDesignTimeBlockProperty;
					if (oldProperty != null)
					{
						UnregisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(new[] { oldProperty }));
					}
				}

				if (input.CurrentContentType == InterchangeableInputType.Port)
				{
					IDesignTimePort port = (IDesignTimePort)e.NewValue;
					RegisterPortEventHandlers(new List<IDesignTimePort>(new[] { port }));
				}
				else
				{
					IDesignTimeBlockProperty property = (IDesignTimeBlockProperty)e.NewValue;
					RegisterPropertyEventHandlers(new List<IDesignTimeBlockProperty>(new[] { property }));
				}
			}
		}

		/// <summary>
		/// Handles four pairings: port to property, property to port, port to port, and property to
		/// property. Each runs inside ExecuteAtomicaly, so removal and creation form one step on
		/// the runtime block. Any other pairing, such as a null old or new content, returns false
		/// without touching the block. New properties take the design-time value, and new ports go
		/// through CreatePort, which replays their connections unless _internalChange is set.
		/// </summary>
		private bool ChangeInterchangeableInputContent(RuntimeBlock block, IInterchangeableInputContent oldContent,
			IInterchangeableInputContent newContent)
		{
			bool success = false;

			IDesignTimePort oldPort = oldContent as IDesignTimePort;
			IDesignTimeBlockProperty newProperty = newContent as IDesignTimeBlockProperty;

			if (oldPort != null && newProperty != null)
			{
				block.ExecuteAtomicaly(() =>
				{
					// Remove old port
					RemovePort(block, oldPort);

					// Add new property
					RuntimeBlockProperty runtimeProperty = block.CreateProperty(newProperty.Descriptor);
					if (runtimeProperty != null)
					{
						runtimeProperty.UpdatePropertyFromDesignTime(newProperty);
					}
				});

				success = true;
			}
			else
			{
				IDesignTimeBlockProperty oldProperty = oldContent as IDesignTimeBlockProperty;
				IDesignTimePort newPort = newContent as IDesignTimePort;

				if (oldProperty != null && newPort != null)
				{
					block.ExecuteAtomicaly(() =>
					{
						// Remove old property
						block.RemoveProperty(oldProperty.Descriptor);

						// Add new port
						CreatePort(block, newPort);
					});

					success = true;
				}
				else if (oldPort != null && newPort != null)
				{
					block.ExecuteAtomicaly(() =>
					{
						// Remove old port
						RemovePort(block, oldPort);
						block.RemovePort(oldPort.PortDescriptor);

						// Add new port
						CreatePort(block, newPort);
					});

					success = true;
				}
				else if (oldProperty != null && newProperty != null)
				{
					block.ExecuteAtomicaly(() =>
					{
						// Remove old property
						block.RemoveProperty(oldProperty.Descriptor);

						// Add new property
						RuntimeBlockProperty runtimeProperty = block.CreateProperty(newProperty.Descriptor);
						if (runtimeProperty != null)
						{
							runtimeProperty.UpdatePropertyFromDesignTime(newProperty);
						}
					});

					success = true;
				}
			}

			return success;
		}

		/// <summary>
		/// Design-time to runtime direction for ports. Every port gets connection and attribute
		/// handlers; data ports also get type, mode and edit-value handlers, and event ports get
		/// execution-request handlers. Each type check is independent, so a port matching several
		/// interfaces gets the handlers of each.
		/// </summary>
		private void RegisterPortEventHandlers(IList<IDesignTimePort> ports)
		{
			for (int i = 0; i < ports.Count; i++)
			{
				IDesignTimePort port = ports[i];

				port.ConnectionsChanged -= HandlePortConnectionsChanged;
				port.AttributeChanged -= HandlePortAttributeChanged;

				port.ConnectionsChanged += HandlePortConnectionsChanged;
				port.AttributeChanged += HandlePortAttributeChanged;

				IDesignTimeDataPort dataPort = port as IDesignTimeDataPort;

				if (dataPort != null)
				{
					dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
					dataPort.PortModeChanged -= HandleDataPortPortModeChanged;
					dataPort.EditValueChanged -= HandleDataPortEditValueChanged;

					dataPort.DataTypeChanged += HandleDataPortDataTypeChanged;
					dataPort.PortModeChanged += HandleDataPortPortModeChanged;
					dataPort.EditValueChanged += HandleDataPortEditValueChanged;
				}

				IDesignTimeEventInPort eventInPort = port as IDesignTimeEventInPort;
				if (eventInPort != null)
				{
					eventInPort.InputEventExecutionRequested -= HandleInputEventExecutionRequested;
					eventInPort.InputEventExecutionRequested += HandleInputEventExecutionRequested;
				}

				IDesignTimeEventOutPort eventOutPort = port as IDesignTimeEventOutPort;
				if (eventOutPort != null)
				{
					eventOutPort.OutputEventExecutionRequested -= HandleOutputEventExecutionRequested;
					eventOutPort.OutputEventExecutionRequested += HandleOutputEventExecutionRequested;
				}
			}
		}

		/// <summary>
		/// Pushes a value edited at design time into the runtime data port, then asks the block to
		/// schedule itself for that port. Both steps are skipped when the runtime block is missing.
		/// If only the port is missing, ScheduleBlock is still called, with a null port.
		/// </summary>
		private void HandleDataPortEditValueChanged(object sender, ValueChangedEventArgs<object> e)
		{
			IDesignTimeDataPort designTimeDataPort = sender as IDesignTimeDataPort;
			if (designTimeDataPort != null)
			{
				// Find runtime block
				RuntimeBlock block = _runtimeWorkflowModel.FindBlock(designTimeDataPort.Owner.Id);
				RuntimePort runtimePort = block?.GetPortById(designTimeDataPort.Identifier);

				// Update runtime port value
				(runtimePort as RuntimeDataPort)?.SetValueFromOwner(block, e.NewValue);

				// Check if the block should be scheduled for execution
				block?.ScheduleBlock(runtimePort, null);
			}
		}

		/// <summary>
		/// Fires the runtime out-port event on request. Nothing happens if the block, or an
		/// out-port with that identifier, is missing.
		/// </summary>
		private void HandleOutputEventExecutionRequested(object sender, EventArgs e)
		{
			IDesignTimeEventOutPort designTimeEventOutPort = sender as IDesignTimeEventOutPort;
			if (designTimeEventOutPort != null)
			{
				RuntimeBlock block = _runtimeWorkflowModel.FindBlock(designTimeEventOutPort.Owner.Id);
				RuntimePort runtimePort = block?.GetPortById(designTimeEventOutPort.Identifier);
				(runtimePort as RuntimeEventOutPort)?.FireEvent();
			}
		}

		/// <summary>
		/// Sets the runtime in-port's event with a null argument when the design-time side requests
		/// execution.
		/// </summary>
		private void HandleInputEventExecutionRequested(object sender, EventArgs e)
		{
			IDesignTimeEventInPort designTimeEventInPort = sender as IDesignTimeEventInPort;
			if (designTimeEventInPort != null)
			{
				// Find runtime block
				RuntimeBlock block = _runtimeWorkflowModel.FindBlock(designTimeEventInPort.Owner.Id);
				RuntimePort runtimePort = block?.GetPortById(designTimeEventInPort.Identifier);

				// Update runtime port value
				(runtimePort as RuntimeEventInPort)?.SetEvent(null);
			}
		}

		/// <summary>
		/// Mirrors the design-time RegisterPortEventHandlers, detaching the same handlers by port
		/// kind.
		/// </summary>
		private void UnregisterPortEventHandlers(IList<IDesignTimePort> ports)
		{
			for (int i = 0; i < ports.Count; i++)
			{
				IDesignTimePort port = ports[i];

				port.ConnectionsChanged -= HandlePortConnectionsChanged;
				port.AttributeChanged -= HandlePortAttributeChanged;

				IDesignTimeDataPort dataPort = port as IDesignTimeDataPort;

				if (dataPort != null)
				{
					dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
					dataPort.PortModeChanged -= HandleDataPortPortModeChanged;
					dataPort.EditValueChanged -= HandleDataPortEditValueChanged;
				}

				IDesignTimeEventInPort eventInPort = port as IDesignTimeEventInPort;
				if (eventInPort != null)
				{
					eventInPort.InputEventExecutionRequested -= HandleInputEventExecutionRequested;
				}

				IDesignTimeEventOutPort eventOutPort = port as IDesignTimeEventOutPort;
				if (eventOutPort != null)
				{
					eventOutPort.OutputEventExecutionRequested -= HandleOutputEventExecutionRequested;
				}
			}
		}

		/// <summary>
		/// Runtime to design-time direction: only data ports get an updater. An existing updater
		/// for the same port instance is reused after its handlers are detached, so repeated calls
		/// do not stack subscriptions. Otherwise the design-time block is found by the runtime
		/// owner's Id and its data port by identifier. A new updater immediately copies the runtime
		/// port's current value to that design-time port. Without a matching design-time data port,
		/// nothing is attached.
		/// </summary>
		private void RegisterPortEventHandlers(IList<RuntimePort> ports)
		{
			for (int i = 0; i < ports.Count; i++)
			{
				RuntimeDataPort runtimePort = ports[i] as RuntimeDataPort;

				if (runtimePort != null)
				{
					RuntimeToDesignTimePortUpdater updater = null;

					if (_updateRuntimeValuesDictionary.ContainsKey(runtimePort))
					{
						updater = _updateRuntimeValuesDictionary[runtimePort];
						runtimePort.ValueChanged -= updater.HandleRuntimeDataPortValueChanged;
						runtimePort.PrefixChanged -= updater.HandleRuntimePortPrefixChanged;
						runtimePort.PostfixChanged -= updater.HandleRuntimePortPostfixChanged;
					}
					else
					{
						IDesignTimeBlock designTimeBlock = _designTimeWorkflowModel.FindBlockByBlockId(runtimePort.Owner.Id);
						IDesignTimeDataPort designTimePort =
							designTimeBlock.FindPortByIdentifier(runtimePort.Identifier) as IDesignTimeDataPort;

						if (designTimePort != null)
						{
							updater = new RuntimeToDesignTimePortUpdater(designTimePort, runtimePort.CurrentValue);
						}
					}

					if (updater != null)
					{
						runtimePort.ValueChanged += updater.HandleRuntimeDataPortValueChanged;
						runtimePort.PrefixChanged += updater.HandleRuntimePortPrefixChanged;
						runtimePort.PostfixChanged += updater.HandleRuntimePortPostfixChanged;

						_updateRuntimeValuesDictionary[runtimePort] = updater;
					}
				}
			}
		}

		/// <summary>
		/// Handlers are detached before Dispose, because a disposed updater throws
		/// ObjectDisposedException from every handler. Ports without an entry are skipped.
		/// </summary>
		private void UnregisterPortEventHandlers(IList<RuntimePort> ports)
		{
			for (int i = 0; i < ports.Count; i++)
			{
				RuntimeDataPort runtimeDataPort = ports[i] as RuntimeDataPort;

				if (runtimeDataPort != null)
				{
					if (_updateRuntimeValuesDictionary.ContainsKey(runtimeDataPort))
					{
						RuntimeToDesignTimePortUpdater updater = _updateRuntimeValuesDictionary[runtimeDataPort];

						runtimeDataPort.ValueChanged -= updater.HandleRuntimeDataPortValueChanged;
						runtimeDataPort.PrefixChanged -= updater.HandleRuntimePortPrefixChanged;
						runtimeDataPort.PostfixChanged -= updater.HandleRuntimePortPostfixChanged;

						_updateRuntimeValuesDictionary.Remove(runtimeDataPort);

						updater.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// The sender is not read, since each connection names both its ports and their owners.
		/// Only Add and Remove are applied.
		/// </summary>
		private void HandlePortConnectionsChanged(object sender, ListChangedEventArgs<IDesignTimeConnection> e)
		{
			switch (e.Action)
			{
				case ListAction.Add:
					for (int i = 0; i < e.NewItems.Count; i++)
					{
						OnPortsConnected(e.NewItems[i]);
					}

					break;

				case ListAction.Remove:
					for (int i = 0; i < e.OldItems.Count; i++)
					{
						OnPortsDisconnected(e.OldItems[i]);
					}

					break;

				default:
					_log.Debug("Invalid action in HandlePortConnectionsChanged: " + e.Action);
					break;
			}
		}

		/// <summary>
		/// Copies the changed attribute's value onto the runtime port attribute with the same ID. A
		/// missing runtime block, port or attribute is only logged.
		/// </summary>
		private void HandlePortAttributeChanged(object sender, AttributeChangedEventArgs e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			IDesignTimePort designTimePort = (IDesignTimePort)sender;
			RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimePort.Owner.Id);

			if (runtimeBlock != null)
			{
				RuntimePort runtimePort = runtimeBlock.GetPortById(designTimePort.Identifier);

				if (runtimePort != null)
				{
					IPortAttribute attribute = runtimePort.GetAttribute(e.Attribute.ID);

					if (attribute != null)
					{
						attribute.Value = e.Attribute.Value;
					}
					else
					{
						_log.DebugFormat("Failed to update port attribute '" + e.Attribute.Name + "' on block '" +
										 designTimePort.Owner.DisplayName + "' on port '" + designTimePort.Identifier +
										 "'. Attribute not found.");
					}
				}
				else
				{
					_log.DebugFormat("Failed to update port attribute '" + e.Attribute.Name + "' on block '" +
									 designTimePort.Owner.DisplayName + "'. Runtime port '" + designTimePort.Identifier +
									 "' not found.");
				}
			}
			else
			{
				_log.DebugFormat("Failed to update port attribute '" + e.Attribute.Name + "' on block '" +
								 designTimePort.Owner.DisplayName +
								 "'. Runtime block not found.");
			}
		}

		/// <summary>
		/// Connects only when both runtime blocks exist and the connection is not already present,
		/// so a connection can be replayed from either port without being duplicated. With A.out
		/// connected to B.in, the call from B's in-port connects, and the later call from A's
		/// out-port finds the connection and stops. Missing blocks are logged, naming whichever
		/// side is absent.
		/// </summary>
		private void OnPortsConnected(IDesignTimeConnection connection)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			// Check if connecting 
			RuntimeBlock inBlock = _runtimeWorkflowModel.FindBlock(connection.InPort.Owner.Id);
			RuntimeBlock outBlock = _runtimeWorkflowModel.FindBlock(connection.OutPort.Owner.Id);

			if (inBlock != null && outBlock != null)
			{
				if (!inBlock.ExistsConnection(connection.InPort.Identifier, outBlock, connection.OutPort.Identifier))
				{
					if (!inBlock.ConnectPorts(connection.InPort.Identifier, outBlock, connection.OutPort.Identifier))
					{
						_log.DebugFormat(
							"Failed to connect ports: From Block:{0} Port:{1} to Block:{2} Port:{3}",
							inBlock.Id, connection.InPort.Identifier, outBlock.Id, connection.OutPort.Identifier);
					}
				}
			}
			else
			{
				if (inBlock == null && outBlock == null)
				{
					_log.DebugFormat("Failed to connect ports. Blocks not found. InBlock:{0} OutBlock:{1}",
						connection.InPort.Owner.Id, connection.OutPort.Owner.Id);
				}
				else if (inBlock == null)
				{
					_log.DebugFormat("Failed to connect ports. Block not found. InBlock:{0}",
						connection.InPort.Owner.Id);
				}
				else
				{
					_log.DebugFormat("Failed to connect ports. Block not found. OutBlock:{0}",
						connection.OutPort.Owner.Id);
				}
			}
		}

		/// <summary>
		/// Mirrors OnPortsConnected: only an existing connection is disconnected, so a second
		/// notification for the same connection does nothing.
		/// </summary>
		private void OnPortsDisconnected(IDesignTimeConnection connection)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			// Check if disconnecting 
			RuntimeBlock inBlock = _runtimeWorkflowModel.FindBlock(connection.InPort.Owner.Id);
			RuntimeBlock outBlock = _runtimeWorkflowModel.FindBlock(connection.OutPort.Owner.Id);

			if (inBlock != null && outBlock != null)
			{
				if (inBlock.ExistsConnection(connection.InPort.Identifier, outBlock,
					connection.OutPort.Identifier))
				{
					if (!inBlock.DisconnectPorts(connection.InPort.Identifier, outBlock,
						connection.OutPort.Identifier))
					{
						_log.DebugFormat(
							"Failed to disconnect ports: From Block:{0} Port:{1} to Block:{2} Port:{3}",
							inBlock.Id, connection.InPort.Identifier, outBlock.Id, connection.OutPort.Identifier);
					}
				}
			}
			else
			{
				if (inBlock == null && outBlock == null)
				{
					_log.DebugFormat("Failed to disconnect ports. Blocks not found. InBlock:{0} OutBlock:{1}",
						connection.InPort.Owner.Id, connection.OutPort.Owner.Id);
				}
				else if (inBlock == null)
				{
					_log.DebugFormat("Failed to disconnect ports. Block not found. InBlock:{0}",
						connection.InPort.Owner.Id);
				}
				else
				{
					_log.DebugFormat("Failed to disconnect ports. Block not found. OutBlock:{0}",
						connection.OutPort.Owner.Id);
				}
			}
		}

		#region Port event handlers

		/// <summary>
		/// Forwards the mode change; a false return from ChangePortMode is logged.
		/// </summary>
		private void HandleDataPortPortModeChanged(object sender, ValueChangedEventArgs<PortMode> e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			IDesignTimeDataPort designTimePort = (IDesignTimeDataPort)sender;
			RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimePort.Owner.Id);
			if (runtimeBlock != null)
			{
				if (!runtimeBlock.ChangePortMode(designTimePort.Identifier, e.NewValue))
				{
					_log.DebugFormat("Failed to change port mode. Block:{0} Port:{1}",
						runtimeBlock.Id, designTimePort.Identifier);
				}
			}
		}

		/// <summary>
		/// The updater map is keyed by port instance. So the runtime port's updater is detached
		/// before the type change, and the port is looked up again afterwards so handlers land on
		/// whatever port carries the identifier then. Ports with a dynamic descriptor change to the
		/// design-time current type; others change by descriptor and identifier. Re-registering
		/// creates a fresh updater, which copies the port's current runtime value to the
		/// design-time port.
		/// </summary>
		private void HandleDataPortDataTypeChanged(object sender,
			ValueChangedEventArgs<IBlockDataType> e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			IDesignTimeDataPort designTimePort = (IDesignTimeDataPort)sender;
			RuntimeBlock runtimeBlock = _runtimeWorkflowModel.FindBlock(designTimePort.Owner.Id);

			if (runtimeBlock != null)
			{
				RuntimePort runtimePort = runtimeBlock.GetPortById(designTimePort.Identifier);
				if (runtimePort != null)
				{
					UnregisterPortEventHandlers(new List<RuntimePort>(new[] { runtimePort }));
				}

				DynamicPortDescriptor dynamicPortDescriptor = designTimePort.PortDescriptor as DynamicPortDescriptor;
				if (dynamicPortDescriptor != null)
				{
					if (!runtimeBlock.ChangePortDataType(designTimePort.CurrentDataType, dynamicPortDescriptor))
					{
						_log.DebugFormat("Failed to change port data type. Block:{0} Port:{1}",
							runtimeBlock.Id,
							designTimePort.Identifier);
					}
				}
				else
				{
					if (!runtimeBlock.ChangePortDataType(designTimePort.PortDescriptor, designTimePort.Identifier))
					{
						_log.DebugFormat("Failed to change port data type. Block:{0} Port:{1}",
							runtimeBlock.Id,
							designTimePort.Identifier);
					}
				}

				runtimePort = runtimeBlock.GetPortById(designTimePort.Identifier);
				if (runtimePort != null)
				{
					RegisterPortEventHandlers(new List<RuntimePort>(new[] { runtimePort }));
				}
			}
		}

		#endregion

		#region Property event handlers

		/// <summary>
		/// Only properties whose descriptor marks them as runtime properties are linked. Each call
		/// creates a new updater and stores it under the design-time property, replacing any
		/// earlier entry. It then pushes the design-time value into the runtime block. When the
		/// runtime block or property does not exist yet, only the design-time handler is attached.
		/// </summary>
		private void RegisterPropertyEventHandlers(IList<IDesignTimeBlockProperty> properties)
		{
			for (int i = 0; i < properties.Count; i++)
			{
				IDesignTimeBlockProperty property = properties[i];

				if (property.Descriptor.IsRuntimeProperty)
				{
					property.PropertyChanged -= HandlePropertyPropertyChanged;
					property.PropertyChanged += HandlePropertyPropertyChanged;

					RuntimeBlock block = _runtimeWorkflowModel.FindBlock(property.Owner.Id);
					RuntimeBlockProperty runtimeProperty = block?.GetProperty(property.Descriptor);

					RuntimeToDesignTimePropertyUpdater propertyUpdater =
						new RuntimeToDesignTimePropertyUpdater(property);

					if (runtimeProperty != null)
					{
						runtimeProperty.PrefixChanged -= propertyUpdater.HandlePropertyPrefixChanged;
						runtimeProperty.PrefixChanged += propertyUpdater.HandlePropertyPrefixChanged;

						//updates propertydisplay when postfix is changed
						runtimeProperty.PostfixChanged -= propertyUpdater.HandlePropertyPostfixChanged;
						runtimeProperty.PostfixChanged += propertyUpdater.HandlePropertyPostfixChanged;

						runtimeProperty.PropertyChanged -= propertyUpdater.HandlePropertyChanged;
						runtimeProperty.PropertyChanged += propertyUpdater.HandlePropertyChanged;
					}

					// runtimeProperty can be null here. Unregistering such an entry then skips
					// the runtime-side handlers.
					_updateRuntimePropertiesDictionary[property] =
						new Tuple<RuntimeBlockProperty, RuntimeToDesignTimePropertyUpdater>(
							runtimeProperty, propertyUpdater);

					block?.ChangePropertyValueFromDesignTime(property);
				}
			}
		}

		/// <summary>
		/// The design-time handler is detached only for runtime properties. Any stored entry is
		/// detached, removed and disposed, in that order.
		/// </summary>
		private void UnregisterPropertyEventHandlers(IList<IDesignTimeBlockProperty> properties)
		{
			for (int i = 0; i < properties.Count; i++)
			{
				IDesignTimeBlockProperty property = properties[i];

				if (property.Descriptor.IsRuntimeProperty)
				{
					property.PropertyChanged -= HandlePropertyPropertyChanged;
				}

				if (_updateRuntimePropertiesDictionary.TryGetValue(property,
					out Tuple<RuntimeBlockProperty, RuntimeToDesignTimePropertyUpdater> values))
				{
					if (values.Item1 != null)
					{
						values.Item1.PropertyChanged -= values.Item2.HandlePropertyChanged;
						values.Item1.PrefixChanged -= values.Item2.HandlePropertyPrefixChanged;
						values.Item1.PostfixChanged -= values.Item2.HandlePropertyPostfixChanged;
					}

					_updateRuntimePropertiesDictionary.Remove(property);

					values.Item2.Dispose();
				}
			}
		}

		/// <summary>
		/// Reads the property from the event arguments rather than the sender, then pushes its
		/// value into the runtime block if one exists.
		/// </summary>
		private void HandlePropertyPropertyChanged(object sender, DesignTimeBlockPropertyEventArgs e)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(WorkflowRuntimeUpdater));
			}

			IDesignTimeBlockProperty property = e.Property;

			RuntimeBlock block = _runtimeWorkflowModel.FindBlock(property.Owner.Id);
			block?.ChangePropertyValueFromDesignTime(property);
		}

		#endregion

		#region Nested type: NotifyInitialized

		/// <summary>
		/// Holds a single callback handed over through SetNotificationCallback and runs it when
		/// CallNotifyInitialized is called. The callback is cleared after it runs, so a second call
		/// does nothing, as does a call before any callback was set. A null callback is rejected
		/// with ArgumentNullException.
		/// </summary>
		private class NotifyInitialized : INotifyInitialized
		{
			private Action _callback;

			public void SetNotificationCallback(Action callback)
			{
				if (callback == null)
				{
					throw new ArgumentNullException("callback");
				}

				_callback = callback;
			}

			public void CallNotifyInitialized()
			{
				if (_callback != null)
				{
					_callback();
					_callback = null;
				}
			}
		}

		#endregion

		#region Nested type: RuntimeToDesignTimeBlockUpdater

		/// <summary>
		/// Copies runtime block state to its design-time block: the calculation-failed flag, and
		/// block information as TargetDisplayName. For time trigger and time condition blocks, it
		/// also refreshes the design-time block information when the next trigger changes. Dispose
		/// only sets a flag, after which every handler throws ObjectDisposedException.
		/// </summary>
		private class RuntimeToDesignTimeBlockUpdater : IDisposable
		{
			private readonly IDesignTimeBlock _designTimeBlock;
			private bool _isDisposed;

			public RuntimeToDesignTimeBlockUpdater(IDesignTimeBlock designTimeBlock)
			{
				_isDisposed = false;

				_designTimeBlock = designTimeBlock ?? throw new ArgumentNullException("designTimeBlock");
			}

			#region IDisposable Members

			public void Dispose()
			{
				_isDisposed = true;
			}

			#endregion

			public void HandleCalculationFailedChanged(object sender, ValueEventArgs<bool> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimeBlockUpdater));
				}

				_designTimeBlock.CalculationFailed = e.Value;
			}

			public void HandleBlockInformationChanged(object sender, ValueEventArgs<string> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimeBlockUpdater));
				}

				_designTimeBlock.TargetDisplayName = e.Value;
			}

			public void NextTimeTriggerChanged(object sender, EventArgs e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimeBlockUpdater));
				}

				// Only a matching design-time type is refreshed; for any other block both casts
				// give null.
				TimeTriggerDesignTimeBlock timeTriggerDesignTimeBlock = _designTimeBlock as TimeTriggerDesignTimeBlock;
				timeTriggerDesignTimeBlock?.UpdateBlockInformation();

				TimeConditionDesignTimeBlock timeConditionDesignTimeBlock = _designTimeBlock as TimeConditionDesignTimeBlock;
				timeConditionDesignTimeBlock?.UpdateBlockInformation();
			}
		}

		#endregion

		#region Nested type: RuntimeToDesignTimePortUpdater

		/// <summary>
		/// Copies the runtime value, prefix and postfix to one design-time data port. The
		/// constructor already writes the initial value, so the design-time side shows the current
		/// runtime value as soon as the updater exists.
		/// </summary>
		private class RuntimeToDesignTimePortUpdater : IDisposable
		{
			private readonly IDesignTimeDataPort _designTimeDataPort;
			private bool _isDisposed;

			public RuntimeToDesignTimePortUpdater(IDesignTimeDataPort designTimeDataPort, object initialValue)
			{
				_isDisposed = false;

				_designTimeDataPort = designTimeDataPort ?? throw new ArgumentNullException("designTimeDataPort");
				_designTimeDataPort.CurrentRuntimeValue = initialValue;
			}

			#region IDisposable Members

			public void Dispose()
			{
				_isDisposed = true;
			}

			#endregion

			public void HandleRuntimeDataPortValueChanged(object sender, ValueChangedEventArgs<object> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimePortUpdater));
				}

				_designTimeDataPort.CurrentRuntimeValue = e.NewValue;
			}

			public void HandleRuntimePortPrefixChanged(object sender, ValueEventArgs<string> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimePortUpdater));
				}

				_designTimeDataPort.Prefix = e.Value;
			}

			public void HandleRuntimePortPostfixChanged(object sender, ValueEventArgs<string> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimePortUpdater));
				}

				_designTimeDataPort.Postfix = e.Value;
			}
		}

		#endregion

		#region Nested type: RuntimeToDesignTimePropertyUpdater

		/// <summary>
		/// Copies prefix and postfix unconditionally. The property value is copied only when the
		/// design-time descriptor carries the runtime-to-design-time update attribute; other
		/// runtime value changes are ignored.
		/// </summary>
		private class RuntimeToDesignTimePropertyUpdater : IDisposable
		{
			private readonly IDesignTimeBlockProperty _designTimeBlockProperty;
			private bool _isDisposed;

			public RuntimeToDesignTimePropertyUpdater(IDesignTimeBlockProperty designTimeBlockProperty)
			{
				_isDisposed = false;

				_designTimeBlockProperty = designTimeBlockProperty
										   ?? throw new ArgumentNullException("designTimeBlockProperty");
			}

			#region IDisposable Members

			public void Dispose()
			{
				_isDisposed = true;
			}

			#endregion

			public void HandlePropertyChanged(object sender, ValueEventArgs<object> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimePropertyUpdater));
				}

				if (_designTimeBlockProperty.Descriptor
					.HasAttribute(BlockPropertyRuntimeToDesignTimeUpdateAttribute.AttributeID))
				{
					_designTimeBlockProperty.Value = e.Value;
				}
			}

			public void HandlePropertyPrefixChanged(object sender, ValueEventArgs<string> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimePropertyUpdater));
				}

				_designTimeBlockProperty.Prefix = e.Value;
			}

			public void HandlePropertyPostfixChanged(object sender, ValueEventArgs<string> e)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException(nameof(RuntimeToDesignTimePropertyUpdater));
				}

				_designTimeBlockProperty.Postfix = e.Value;
			}
		}

		#endregion
	}
}
