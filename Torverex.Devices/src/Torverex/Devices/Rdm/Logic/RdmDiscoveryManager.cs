/*
 * Runs RDM discovery on one port as a chain driven by responses. A binary search over the
 * unique-id range finds each responder and mutes it. The code then reads the responder's
 * DEVICE_INFO, its supported parameters and their descriptions, and a series of per-parameter
 * reads, then walks its sub devices and returns to the search. HandleResponse receives each
 * answer, or each no-answer, to the request last queued through NFM, and each step usually ends by
 * queuing the next request or calling the next step. All progress lives in the instance's fields,
 * and Reset returns every one of them to its starting value. Before the first probe, unmute-all is
 * sent twice; afterwards the low-priority queue drains before the discovery parameter list, then
 * the sub devices are walked, and then the search resumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;

// ReSharper disable StringLiteralTypo
// ReSharper disable CommentTypo

namespace Torverex.Devices.Rdm.Logic
{
	/// <summary>
	/// The fields below are cursors for a single conversation with one device, so handling two
	/// unrelated responses interleaved would mix up their progress.
	/// </summary>
	internal class RdmDiscoveryManager : RPM
	{
		// Class configuration parameters and constants

		// Full unique id range searched by the discovery
		private const ulong LowestUniqueId = 0x100000000;
		/// <summary>
		/// These two bounds seed _tree in both the constructor and Reset, so changing them changes
		/// the range of every full search.
		/// </summary>
		private const ulong HighestUniqueId = 0x7FFFFFFFFFFF;

		// Upper bound of the sub device index
		private const ushort MaxSubDeviceIndex = 512;

		/// <summary>
		/// The unique id decoded from the last single-id discovery response; every later request
		/// for that device and its sub devices is addressed to it.
		/// </summary>
		protected RdmUniqueId SourceId;
		/// <summary>
		/// Counts unmute-all responses; the search starts only after two of them.
		/// </summary>
		private int _unmuteCount;
		/// <summary>
		/// Last self-test index requested, from 1 to 255; 0 means the walk is idle.
		/// </summary>
		private byte _selfTestIndex;
		private byte _dmxPersonalityIndex;
		private byte _lockStateIndex;
		/// <summary>
		/// Taken from DEVICE_INFO and used as the upper bound of the personality description walk;
		/// it is zero when DEVICE_INFO could not be decoded.
		/// </summary>
		private byte _dmxPersonalityCount;
		/// <summary>
		/// The model element under which incoming responses are stored; it points at the root
		/// device or at the current sub device.
		/// </summary>
		private RdmModelElementId _deviceModelElementId;
		/// <summary>
		/// 0 addresses the root device; 1 and up address sub devices during the walk.
		/// </summary>
		private ushort _currentSubDeviceIndex;
		/// <summary>
		/// Holds the first sub device element seen in the current walk, so that later sub devices
		/// can be compared with it; ProcessSubDeviceInfo clears it when a walk starts.
		/// </summary>
		private RdmModelElementId? _preDiscoveredModelElementId;
		/// <summary>
		/// The unique-id range being probed right now.
		/// </summary>
		protected YGM _tree;
		private bool _performingFullDiscovery;

		/// <summary>
		/// Each entry is a split whose Right half still has to be probed after its Left half is
		/// finished.
		/// </summary>
		protected readonly Stack<HGM> WorkStack = new Stack<HGM>();
		/// <summary>
		/// Status ids found in STATUS_MESSAGES that have no predefined description, so
		/// STATUS_ID_DESCRIPTION must be fetched for them one at a time.
		/// </summary>
		private readonly HashSet<RdmStatusMessageId> UndefinedStatusIds = new HashSet<RdmStatusMessageId>();
		private readonly List<RdmStatusMessage> DiscoveredStatusMessages = new List<RdmStatusMessage>();
		/// <summary>
		/// -1 means the DMX footprint has not been read yet; any other value counts down the slots
		/// still to describe.
		/// </summary>
		private int _dmxSlotDescriptionIndex = -1;
		private Queue<RdmParameterId> _queuedParameterList = new Queue<RdmParameterId>();
		private Queue<RdmParameterId> _discoveryParameterList = new Queue<RdmParameterId>();
		private Queue<ushort> _parameterDescriptionList = new Queue<ushort>();
		/// <summary>
		/// Counts down the sensors still to read; -1 means SensorCount has not been read yet.
		/// </summary>
		private int _sensorRangeIndex = -1;
		/// <summary>
		/// Last sensor number requested; starting at -1 makes the first request go to sensor 0.
		/// </summary>
		private int _sensorIndex = -1;
		/// <summary>
		/// -1 means the sub device count is not known for the current device.
		/// </summary>
		private int _subDeviceCount = -1;

		// Initialization & Termination
		public RdmDiscoveryManager(LFM portDevice) : base(portDevice)
		{
			// Initialize the tree to full range in the first entry
			_tree = new YGM(new RdmUniqueId(LowestUniqueId), new RdmUniqueId(HighestUniqueId));
			// Seeding the stack with a split of the full range gives the first empty probe a Right
			// half to pop.
			WorkStack.Push(_tree.Split());
		}

		// Overriden & overrideable members

		public override void Dispose()
		{
		}

		/// <summary>
		///     Gets a value indicating whether supports self test.
		/// </summary>
		/// <value><c>true</c> if [supports self test]; otherwise, <c>false</c>.</value>
		internal bool SupportsSelfTest => true;

		/// <summary>
		///     Gets a value indicating whether the device has sub devices left to discover.
		/// </summary>
		/// <value><c>true</c> if [sub devices supported]; otherwise, <c>false</c>.</value>
		private bool SubDevicesSupported => _subDeviceCount > 0;

		/// <summary>
		/// Raised with DiscoveryStarted when a device or sub device element is first created, and
		/// with DiscoveryCompleted when it is marked available.
		/// </summary>
		public event EventHandler<RdmDeviceDiscoveryEventArgs> DeviceDiscoveryChanged;

		/// <summary>
		/// Raised only through ProcessRediscoveryComplete.
		/// </summary>
		public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RootDeviceRediscovered;

		public override void HandleResponse(UPM item, GPM response)
		{
			// A null response is ignored entirely and queues nothing.
			if (response != null)
			{
				// The first two responses are the replies to unmute-all. Starting from 0, the
				// first one makes the count 1 and PrepareDiscovery queues a second unmute. The
				// next one makes the count 2 and PrepareDiscovery starts the branch search.
				if (_unmuteCount < 2)
				{
					_unmuteCount++;
					PrepareDiscovery();
					return;
				}

				var command = response.ResponseKind;

				switch (command)
				{
					case QOM.DISCOVERY_RESPONSE:
					{
						// A valid reply from a range wider than one id could still come from
						// several devices, so the range is split, the left half is probed and the
						// right half waits on the stack.
						if (!_tree.IsUnique)
						{
							var branch = _tree.Split();
							WorkStack.Push(branch);
							_tree = branch.Left;
							NFM.QueueDiscovery(_tree, PortDevice);
							return;
						}

						// Only a range of a single id gets decoded; a null result is handled like
						// a collision below.
						var uniqueId = BFM.DecodeDiscoveryResponse((TGM)response.MessageStruct);
						if (uniqueId.HasValue)
						{
							// _tree moves on to the next waiting right half before the device is
							// interrogated, so StartBranchDiscovery resumes the search from there
							// afterwards.
							if (WorkStack.Count > 0)
							{
								_tree = WorkStack.Pop().Right;
							}

							SourceId = uniqueId.Value;
							// Muting stops this device from answering later discovery probes; its
							// ACK leads to HandleAckResponse under DiscoveryMute.
							NFM.QueueMute(SourceId, PortDevice);
							return;
						}

						// The response could not be decoded even at one id, so it is split and
						// searched again like a collision.
						var collisionBranch = _tree.Split();
						WorkStack.Push(collisionBranch);
						_tree = collisionBranch.Left;
						NFM.QueueDiscovery(_tree, PortDevice);
						return;
					}

					case QOM.COLLISION:
					{
						var branch = _tree.Split();
						WorkStack.Push(branch);
						_tree = branch.Left;
						NFM.QueueDiscovery(_tree, PortDevice);
						return;
					}

					case QOM.NO_RESPONSE:
						// No answer to a discovery probe means the branch is empty; no answer to
						// any other request goes to the per-parameter handling in
						// HandleNoResponse.
						if (item.RequestStruct.Command == ZOM.Discovery)
						{
							if (WorkStack.Count > 0)
							{
								// Nothing answered in this branch, move down the stack and test the other branch
								CompletedDiscoveryPromotion(_tree);
								_tree = WorkStack.Pop().Right;
								NFM.QueueDiscovery(_tree, PortDevice);
								return;
							}

							// An empty stack means every branch has been probed, so control passes
							// to StartGettingLowPriorityParameters.
							StartGettingLowPriorityParameters();
							return;
						}

						HandleNoResponse(item);
						return;

					case QOM.RESPONSE_RECEIVED:
						HandleReceivedResponse(item, response);
						break;

					default:
						return;
				}
			}
		}

		/// <summary>
		/// Treats a timeout like an empty answer and advances the same cursor that an ACK would.
		/// The sensor cases decrement _sensorRangeIndex so that the skipped sensor still counts
		/// toward the end of the loop.
		/// </summary>
		private void HandleNoResponse(UPM item)
		{
			var parameter = item.RequestStruct.ParameterId;

			switch (parameter)
			{
				case RdmParameterId.SensorDefinition:
					_sensorRangeIndex--;
					ProcessSensorDefinition();
					break;

				case RdmParameterId.SlotDescription:
					ProcessDmxSlotDescription();
					break;

				case RdmParameterId.SelfTestDescription:
					ProcessSelfTestDescription();
					break;

				case RdmParameterId.DmxPersonalityDescription:
					ProcessDmxPersonalityDescription();
					break;

				case RdmParameterId.LockStateDescription:
					ProcessLockStateDescription();
					break;

				case RdmParameterId.SensorValue:
					_sensorRangeIndex--;
					ProcessCurrentSensorValue();
					break;

				// No answer to FACTORY_DEFAULTS is stored as if the device had replied with a
				// one-byte false payload. Source and destination are swapped so the synthetic
				// message reads as sent by the device.
				case RdmParameterId.FactoryDefaults:
				{
					const byte payloadLength = 25;
					var deviceModelElementId = _deviceModelElementId;

					GPM get = new GPM(new BGM
						{
							Command = ZOM.GetResponse,
							DestinationAddress = item.RequestStruct.SourceAddress,
							MessageLength = payloadLength,
							SubStartCode = 1,
							ParameterId = RdmParameterId.FactoryDefaults,
							ParameterDataLength = 1,
							PortIdResponseType = item.SourcePort,
							MessageCount = 1,
							SourceAddress = item.RequestStruct.DestinationAddress,
							SubDeviceIndex = item.RequestStruct.SubDeviceIndex,
							TransactionNumber = item.RequestStruct.TransactionNumber
						},
						BitConverter.GetBytes(false), item.DestinationPort, payloadLength + 2, QOM.RESPONSE_RECEIVED,
						item.PacketId);

					// The value is stored under the element captured before the call, and then the
					// queue moves on.
					RdmModelHelper.ProcessReceivedResponse(deviceModelElementId, get, RdmModelManager);

					ProcessMessageQueue();

					break;
				}

				case RdmParameterId.ParameterDescription:
					ProcessSupportedParameterDescription();
					break;

				default:
					// Any other parameter that times out is simply skipped.
					ProcessMessageQueue();
					break;
			}
		}

		public override void StartDiscovery()
		{
			// Repeated calls do nothing until Reset clears the flag.
			if (!_performingFullDiscovery)
			{
				PrepareDiscovery();
				_performingFullDiscovery = true;
			}
		}

		/// <summary>
		/// Returns every cursor and queue to its starting value. Because _unmuteCount goes back to
		/// 0, the next StartDiscovery again sends two unmute-all rounds before probing.
		/// </summary>
		public override void Reset()
		{
			_performingFullDiscovery = false;
			SourceId = RdmUniqueId.Empty;

			_unmuteCount = 0;

			_dmxPersonalityCount = 0;
			_dmxPersonalityIndex = 0;
			_selfTestIndex = 0;
			_lockStateIndex = 0;

			_dmxSlotDescriptionIndex = -1;
			_deviceModelElementId = default(RdmModelElementId);

			_sensorRangeIndex = -1;
			_sensorIndex = -1;
			_subDeviceCount = -1;
			_currentSubDeviceIndex = 0;

			_queuedParameterList.Clear();
			_discoveryParameterList.Clear();
			_parameterDescriptionList.Clear();
			DiscoveredStatusMessages.Clear();
			UndefinedStatusIds.Clear();

			// Initialize the tree to full range in the first entry
			_tree = new YGM(new RdmUniqueId(LowestUniqueId), new RdmUniqueId(HighestUniqueId));
			WorkStack.Clear();
			WorkStack.Push(new HGM(_tree, _tree));
		}

		protected void PrepareDiscovery()
		{
			// Each call sends at most one request: either an unmute-all or the first probe of
			// _tree.
			if (_unmuteCount < 2)
			{
				NFM.QueueUnmuteAll(PortDevice);
				return;
			}

			StartBranchDiscovery();
		}

		/// <summary>
		/// Clears the sub device state so the next device found starts its own walk, then probes
		/// whatever range _tree holds.
		/// </summary>
		protected override void StartBranchDiscovery()
		{
			_subDeviceCount = -1;
			_currentSubDeviceIndex = 0;
			NFM.QueueDiscovery(_tree, PortDevice);
		}

		/// <summary>
		/// Empty by default; it receives the range that gave no response just before that range is
		/// dropped for the next right half.
		/// </summary>
		protected virtual void CompletedDiscoveryPromotion(YGM currentRange)
		{
		}

		/// <summary>
		/// When the payload is two bytes, the reason code is built from them in reverse order. Any
		/// other length leaves nackReason null, which the default case logs as "generic nack".
		/// </summary>
		protected virtual void HandleNackResponse(GPM rmf, BGM response, UPM req)
		{
			RdmNackReason? nackReason = null;

			if (rmf.PayloadLength == 2)
			{
				nackReason = (RdmNackReason)ByteConversion.ToUInt16(new[] { rmf.PayloadBytes[1], rmf.PayloadBytes[0] }, 0);
			}

			switch (response.ParameterId)
			{
				case RdmParameterId.SensorDefinition:
					_sensorRangeIndex--;
					ProcessSensorDefinition();
					break;

				case RdmParameterId.SlotDescription:
					ProcessDmxSlotDescription();
					break;

				case RdmParameterId.SelfTestDescription:
					// SupportsSelfTest is true, so a NACK here ends the self-test walk: the index
					// goes back to 0 and the queue moves on.
					if (SupportsSelfTest)
					{
						_selfTestIndex = 0;
						ProcessMessageQueue();
					}
					else
					{
						ProcessSelfTestDescription();
					}

					break;

				case RdmParameterId.DmxPersonalityDescription:
					ProcessDmxPersonalityDescription();
					break;

				case RdmParameterId.LockStateDescription:
					ProcessLockStateDescription();
					break;

				case RdmParameterId.DeviceInfo:
					// SubDeviceOutOfRange on DEVICE_INFO means the index went past the last sub
					// device, so the walk moves on. Any other DEVICE_INFO NACK also moves on past
					// this device or sub device.
					ProcessSubDeviceInfo();
					break;

				case RdmParameterId.ParameterDescription:
					// The rejected parameter id is read from the request's payload, because the
					// NACK carries only a reason code.
					var pid = ByteConversion.ToUInt16(req.Payload, 0);
					LowPriorityParameterCheck(pid);
					return;

				case RdmParameterId.SubDeviceStatusReportThreshold:
					// Only a root-device NACK with SubDeviceOutOfRange drops this parameter from
					// the device's SUPP element; every case here continues with the queue.
					if (response.SubDeviceIndex == 0 && nackReason.HasValue &&
						nackReason.Value == RdmNackReason.SubDeviceOutOfRange)
					{
						Log.Error(
							$"{SourceId.ManufacturerId}:{SourceId.DeviceId} Sub Device {_currentSubDeviceIndex} in a multi-sensor device nacked 'SUB_DEVICE_STATUS_REPORT_THRESHOLD', there is a problem with this device. This is known issue and will be noted in the report.");
						RemoveSupportedParameter(response.ParameterId);
					}

					ProcessMessageQueue();
					break;

				case RdmParameterId.SupportedParameters:
					ProcessSupportedParameterList();
					break;

				default:
					// Log that the device sent a type of NACK we were not prepared for.
					var nackName = "generic nack";
					if (nackReason.HasValue)
					{
						nackName = System.Enum.GetName(typeof(RdmNackReason), nackReason.Value);

						if (nackReason.Value == RdmNackReason.UnknownPid)
						{
							// UnknownPid also drops the parameter from the device's SUPP element
							// before the error is logged.
							RemoveSupportedParameter(response.ParameterId);
						}
					}

					Log.Error(
						$"{SourceId.ManufacturerId}:{SourceId.DeviceId} Sub Device {_currentSubDeviceIndex} nacked with reason '{nackName}' to '{response.ParameterId.ToFriendlyString()}'");

					// Something we are not prepared for; keep going.
					ProcessMessageQueue();
					break;
			}
		}

		/// <summary>
		/// ACK_OVERFLOW means the device has more data. Each case stores the chunk it got and
		/// queues the same GET again, until a plain ACK for that parameter reaches
		/// HandleAckResponse.
		/// </summary>
		protected virtual void HandleAckOverflowResponse(GPM rmf, BGM response, UPM req)
		{
			switch (response.ParameterId)
			{
				case RdmParameterId.SupportedParameters:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					// Request the rest of the supported parameters
					NFM.QueueGetSupportedParameters(SourceId, PortDevice, _currentSubDeviceIndex);

					break;

				case RdmParameterId.ProxiedDevices:
				case RdmParameterId.SlotInfo:
				case RdmParameterId.DefaultSlotValue:
				case RdmParameterId.ProductDetailIdList:
				case RdmParameterId.LanguageCapabilities:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					NFM.QueueGetRequest(SourceId, PortDevice, (ushort)response.ParameterId,
						_currentSubDeviceIndex);

					break;

				case RdmParameterId.StatusMessages:

					// Status messages build up across overflow chunks, and the repeat request
					// reuses the original request payload.
					var statusMessages = BFM.ProcessStatusMessageResponse(rmf);

					if (statusMessages != null)
					{
						DiscoveredStatusMessages.AddRange(statusMessages);
					}

					// Send it back to the queue, so more status messages get loaded, when all is loaded the queue will then
					// move onto status message info.
					NFM.QueueGetRequest(SourceId, PortDevice, (ushort)response.ParameterId,
						req.Payload, 0);

					break;

				default:
					Log.Error(
						$"{SourceId.ManufacturerId}:{SourceId.DeviceId} Sub Device {_currentSubDeviceIndex} sent response mismatch.  Received Parameter {response.ParameterId.ToFriendlyString()} response but was expecting something else.");
					break;
			}
		}

		protected virtual void HandleAckResponse(GPM rmf, BGM response, UPM req)
		{
			switch (response.ParameterId)
			{
				case RdmParameterId.DiscoveryMute:
					// The mute confirms the device, so its root element is created if needed and
					// its DEVICE_INFO is requested at sub device 0.
					ProcessDiscoveryUniqueBranch(SourceId);

					// Request the device info of the root device
					NFM.QueueGetDeviceInfo(SourceId, PortDevice, 0);

					break;

				case RdmParameterId.DeviceInfo:

					// Process and save off components
					var firstDiscovery = true;

					// This is true only during the sub device walk, because ProcessSubDeviceInfo
					// sets a positive count only after the root's reads are done. A root
					// DEVICE_INFO therefore always counts as a first discovery.
					if (SubDevicesSupported)
					{
						ProcessDiscoverySubDeviceBranch(_currentSubDeviceIndex);
						// Only the first sub device of a walk matches
						// _preDiscoveredModelElementId, because that field is set on the first
						// ProcessDiscoverySubDeviceBranch call of the walk.
						firstDiscovery = _deviceModelElementId.Equals(_preDiscoveredModelElementId);
					}

					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					// The element stays unavailable while its reads run; ProcessSubDeviceInfo
					// marks it available at the end.
					RdmModelHelper.SetAvailabililty(_deviceModelElementId, RdmModelManager.RunTimeModel, false);
					var deviceInfo = RdmModelHelper.GetDeviceInfo(rmf);
					// A personality count of zero makes the personality description walk end on
					// its first call.
					_dmxPersonalityCount = (byte)(deviceInfo.HasValue ? deviceInfo.Value.PersonalityCount : 0);

					if (firstDiscovery)
					{
						// Get the supported parameters next
						NFM.QueueGetSupportedParameters(SourceId, PortDevice, _currentSubDeviceIndex);
					}
					else
					{
						if (_preDiscoveredModelElementId.HasValue &&
							RdmModelHelper.IsDiscovered(_preDiscoveredModelElementId.Value, _deviceModelElementId,
								RdmModelManager.RunTimeModel))
						{
							// When IsDiscovered holds for the later sub device,
							// SUPPORTED_PARAMETERS is not fetched again, and the read queues are
							// built straight from the model.
							ProcessSupportedParameterList();
						}
						else
						{
							NFM.QueueGetSupportedParameters(SourceId, PortDevice, _currentSubDeviceIndex);
						}
					}

					break;

				case RdmParameterId.SupportedParameters:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					// Every supported id goes on the description queue.
					// ProcessSupportedParameterDescription sends one request per response and,
					// once the queue is empty, builds the read queues.
					_parameterDescriptionList =
						new Queue<ushort>(
							RdmModelHelper.GetSupportedParameterIds(_deviceModelElementId, RdmModelManager.RunTimeModel));

					ProcessSupportedParameterDescription();
					break;

				case RdmParameterId.ParameterDescription:

					// Process and save off components
					ProcessSupportedParameterDescription(rmf);
					break;

				case RdmParameterId.SensorDefinition:

					// Process and save off components
					_sensorRangeIndex--;
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessSensorDefinition();
					break;

				case RdmParameterId.SlotDescription:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessDmxSlotDescription();
					break;

				case RdmParameterId.SensorValue:

					// Process and save off components
					_sensorRangeIndex--;
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessCurrentSensorValue();
					break;

				case RdmParameterId.SelfTestDescription:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessSelfTestDescription();
					break;

				case RdmParameterId.DmxPersonalityDescription:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessDmxPersonalityDescription();
					break;

				case RdmParameterId.LockState:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessLockStateDescription();
					break;

				case RdmParameterId.LockStateDescription:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessLockStateDescription();
					break;

				case RdmParameterId.StatusMessages:

					// The undefined set is rebuilt from every accumulated message, including those
					// collected from earlier overflow chunks.
					UndefinedStatusIds.Clear();

					var statusMessages = BFM.ProcessStatusMessageResponse(rmf);

					if (statusMessages != null)
					{
						DiscoveredStatusMessages.AddRange(statusMessages);

						foreach (var id in DiscoveredStatusMessages)
						{
							if (RdmStatusMessageIdDescription.FindPredefinedStatusId(id.StatusMessageId) == null)
							{
								UndefinedStatusIds.Add(id.StatusMessageId);
							}
						}
					}

					GetStatusMessageIdDescription();
					break;

				case RdmParameterId.StatusIdDescription:

					if (UndefinedStatusIds.Count > 0)
					{
						// The description is attributed to First(), which is the same id
						// GetStatusMessageIdDescription asked for, since the set does not change
						// between request and answer.
						var statusId = UndefinedStatusIds.First();
						RdmModelHelper.ProcessReceivedStatusIdDescription(_deviceModelElementId, rmf, statusId,
							RdmModelManager);
						UndefinedStatusIds.Remove(statusId);
					}

					GetStatusMessageIdDescription();
					break;

				case RdmParameterId.ProxiedDevices:
				case RdmParameterId.SlotInfo:
				case RdmParameterId.DefaultSlotValue:
				case RdmParameterId.ProductDetailIdList:
				case RdmParameterId.LanguageCapabilities:

					// Process and save off components
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);

					ProcessDiscoveredSupportedParameters();
					break;

				case RdmParameterId.QueuedMesssage:
					break;

				default:
					// Any other acknowledged parameter is stored, and the queue moves on.
					RdmModelHelper.ProcessReceivedResponse(_deviceModelElementId, rmf, RdmModelManager);
					ProcessMessageQueue();
					break;
			}
		}

		protected virtual void HandleAckTimerResponse(GPM rmf, BGM response, UPM req)
		{
			// ACK_TIMER responses are not retried; discovery moves on to the next queued item.
			ProcessMessageQueue();
		}

		/// <summary>
		/// Points the model at the root element of the device, resets the sub device state for it,
		/// and announces the element only when the model does not hold it yet.
		/// </summary>
		protected virtual void ProcessDiscoveryUniqueBranch(RdmUniqueId p)
		{
			// get device model element
			_deviceModelElementId = RdmModelExtensions.ToRdmModelElementId(p, PortDevice);

			_subDeviceCount = -1;
			_currentSubDeviceIndex = 0;

			var deviceTopologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId);
			if (deviceTopologyElement == null)
			{
				var newDeviceElement = new RdmTopologyElement(_deviceModelElementId, DateTime.Now,
					PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
				NotifyStartDeviceDiscovery(newDeviceElement, PortDevice, DiscoveryType.CompleteDiscovery, false);
			}
		}

		/// <summary>
		/// Each call takes one off the remaining count. For example, a count of 2 goes to 1 for sub
		/// device 1 and to 0 for sub device 2, and the 0 ends the walk in ProcessSubDeviceInfo.
		/// </summary>
		protected virtual void ProcessDiscoverySubDeviceBranch(ushort subDeviceIndex)
		{
			// get device model element
			_subDeviceCount--;
			_currentSubDeviceIndex = subDeviceIndex;

			_deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RdmSubDeviceId)
			{
				PortId = PortDevice.PortId,
				ManufacturerId = SourceId.ManufacturerId,
				DeviceId = SourceId.DeviceId,
				SubDeviceIndex = subDeviceIndex
			};

			var deviceTopologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId);
			if (deviceTopologyElement == null)
			{
				var newDeviceElement = new RdmTopologyElement(_deviceModelElementId, DateTime.Now,
					PortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel);
				NotifyStartDeviceDiscovery(newDeviceElement, PortDevice, DiscoveryType.CompleteDiscovery, false);
			}

			// Preserve the discovered model element
			if (!_preDiscoveredModelElementId.HasValue)
			{
				_preDiscoveredModelElementId = _deviceModelElementId;
			}
		}

		/// <summary>
		/// Passes each supported parameter of the current element to the model, then moves on to
		/// the sub device walk or to the next search branch.
		/// </summary>
		protected virtual void ProcessDiscoveryComplete()
		{
			var deviceElement = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId);
			foreach (var parameterId in RdmModelHelper.GetSupportedParameterList(deviceElement, false, true))
			{
				RdmModelHelper.ProcessSupportedParameter(_deviceModelElementId, parameterId, RdmModelManager);
			}

			ProcessSubDeviceInfo();
		}

		protected virtual void ProcessRediscoveryComplete(RdmRootDeviceRediscoveredEventArgs e)
		{
			RootDeviceRediscovered?.Invoke(this, e);
		}

		protected void NotifyStartDeviceDiscovery(RdmTopologyElement element, LFM pd, DiscoveryType type,
			bool isQueued)
		{
			DeviceDiscoveryChanged?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, pd, type,
				RdmDeviceDiscoveryEventType.DiscoveryStarted, isQueued));
		}

		protected void NotifyEndDeviceDiscovery(RdmTopologyElement element, LFM pd, DiscoveryType type,
			bool isQueued)
		{
			DeviceDiscoveryChanged?.Invoke(this, new RdmDeviceDiscoveryEventArgs(element, pd, type,
				RdmDeviceDiscoveryEventType.DiscoveryCompleted, isQueued));
		}

		private void HandleReceivedResponse(UPM item, GPM response)
		{
			var rmText = (BGM)response.MessageStruct;

			// In a response, the port-id byte carries the response type, which selects the
			// handler.
			switch ((AOM)rmText.PortIdResponseType)
			{
				case AOM.NACK_REASON:
					HandleNackResponse(response, rmText, item);
					break;

				case AOM.ACK:
					HandleAckResponse(response, rmText, item);
					break;

				case AOM.ACK_OVERFLOW:
					HandleAckOverflowResponse(response, rmText, item);
					break;

				case AOM.ACK_TIMER:
					HandleAckTimerResponse(response, rmText, item);
					break;

				default:
					Log.Error("Gets here, but shouldn't");
					break;
			}
		}

		/// <summary>
		/// Only logs an undefined id. On little-endian hosts the byte order is swapped first, and
		/// the id is then classed by range: for example, 0x8001 is above 0x7FFF but not above
		/// 0xFFDF, so it is logged as "Parameter Description". The description walk continues
		/// either way.
		/// </summary>
		private void LowPriorityParameterCheck(ushort parameterId)
		{
			if (!System.Enum.IsDefined(typeof(RdmParameterId), parameterId))
			{
				if (RdmEndian.IsLittleEndian)
				{
					parameterId = RdmEndian.SwapUInt16(parameterId);
				}

				string parameterIdType;

				if (parameterId <= 0x7FFF)
				{
					parameterIdType = "Standard";
				}
				else if (parameterId <= 0xFFDF)
				{
					parameterIdType = "Parameter Description";
				}
				else
				{
					parameterIdType = "Reserved";
				}

				Log.Warn(
					$"{SourceId.ManufacturerId}:{SourceId.DeviceId} Sub Device {_currentSubDeviceIndex} sent unknown Low Priority Parameter Id 0x{parameterId:X4} ({parameterIdType})");
			}

			ProcessSupportedParameterDescription();
		}

		/// <summary>
		/// Rebuilds both read queues from the model for the current element. Clearing the
		/// description queue ends the description walk.
		/// </summary>
		private void ProcessSupportedParameterList()
		{
			// Setup the queues to retrieve all supported features
			_parameterDescriptionList.Clear();
			_discoveryParameterList =
				new Queue<RdmParameterId>(RdmModelHelper.GetDiscoveryParameterList(_deviceModelElementId, RdmModelManager));

			_queuedParameterList =
				new Queue<RdmParameterId>(RdmModelHelper.GetLowPriorityParameterList(_deviceModelElementId,
					RdmModelManager));
			ProcessMessageQueue();
		}

		/// <summary>
		/// Handles one discovery parameter per call. An empty list ends the device's reads through
		/// ProcessDiscoveryComplete.
		/// </summary>
		private void ProcessDiscoveredSupportedParameters()
		{
			if (_discoveryParameterList.Any())
			{
				var nextParemeter = _discoveryParameterList.Dequeue();

				switch (nextParemeter)
				{
					case RdmParameterId.SensorDefinition:
						ProcessSensorDefinition();
						break;
					case RdmParameterId.ProxiedDevices:
						// PROXIED_DEVICES is always read from the root device.
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter, (ushort)0);
						break;
					case RdmParameterId.QueuedMesssage:
						ProcessDiscoveredSupportedParameters();
						break;
					case RdmParameterId.StatusMessages:
						// The list is cleared before a fresh read so that messages from an earlier
						// device are not reprocessed.
						DiscoveredStatusMessages.Clear();
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter, new byte[] { 2 },
							0);
						break;
					case RdmParameterId.ProductDetailIdList:
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter,
							_currentSubDeviceIndex);
						break;
					case RdmParameterId.LanguageCapabilities:
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter,
							_currentSubDeviceIndex);
						break;
					case RdmParameterId.SlotInfo:
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter,
							_currentSubDeviceIndex);
						break;
					case RdmParameterId.SlotDescription:
						ProcessDmxSlotDescription();
						break;
					case RdmParameterId.DefaultSlotValue:
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter,
							_currentSubDeviceIndex);
						break;
					case RdmParameterId.SensorValue:
						ProcessCurrentSensorValue();
						break;
				}
			}
			else
			{
				ProcessDiscoveryComplete();
			}
		}

		/// <summary>
		/// On the first call for a device (count -1), reads SubDeviceCount and restarts the walk.
		/// While sub devices remain below MaxSubDeviceIndex, it marks the previous sub device
		/// available and requests the next one's DEVICE_INFO. Otherwise it finishes the last sub
		/// device and the root device and resumes the search.
		/// </summary>
		private void ProcessSubDeviceInfo()
		{
			if (_subDeviceCount == -1)
			{
				// Determine how many sub devices are defined in the current device
				var element = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId)?.GetElement("DeviceInfo");
				if (element != null)
				{
					var a = element.GetAttribute("DeviceInfo.SubDeviceCount");
					if (a != null)
					{
						_subDeviceCount = ((DFM)a).Value;
					}
					else
					{
						Log.Error(
							$"Problem accessing RDM Discovery Domain for {SourceId.ManufacturerId}:{SourceId.DeviceId}");
					}
				}

				_currentSubDeviceIndex = 0;
				_preDiscoveredModelElementId = null;
			}

			if (_subDeviceCount > 0 && _currentSubDeviceIndex < MaxSubDeviceIndex)
			{
				if (_currentSubDeviceIndex > 0)
				{
					var deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
						RdmModelElementTarget.RdmSubDeviceId)
					{
						ManufacturerId = SourceId.ManufacturerId,
						DeviceId = SourceId.DeviceId,
						PortId = PortDevice.PortId,
						SubDeviceIndex = _currentSubDeviceIndex
					};

					var device = RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelElementId);
					if (device != null)
					{
						RdmModelHelper.SetAvailabililty(device, true);
						NotifyEndDeviceDiscovery(device, PortDevice, DiscoveryType.CompleteDiscovery, false);
					}
				}

				// Request the DEVICE_INFO for the next entry
				_currentSubDeviceIndex++;
				NFM.QueueGetDeviceInfo(SourceId, PortDevice, _currentSubDeviceIndex);
				return;
			}

			// Runs once the count reaches 0 after a walk; the final sub device is not covered by
			// the branch above, so it is marked here.
			if (_currentSubDeviceIndex > 0 && _currentSubDeviceIndex < MaxSubDeviceIndex)
			{
				// Make the last one added visible
				var deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
					RdmModelElementTarget.RdmSubDeviceId)
				{
					ManufacturerId = SourceId.ManufacturerId,
					DeviceId = SourceId.DeviceId,
					PortId = PortDevice.PortId,
					SubDeviceIndex = _currentSubDeviceIndex
				};

				var device = RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelElementId);
				if (device != null)
				{
					RdmModelHelper.SetAvailabililty(device, true);
					NotifyEndDeviceDiscovery(device, PortDevice, DiscoveryType.CompleteDiscovery, false);
				}
			}

			// Mark the root device as usable
			var deviceElementId = RdmModelExtensions.ToRdmModelElementId(SourceId, PortDevice);
			var deviceElement = RdmModelManager.RunTimeModel.GetTopologyElement(deviceElementId);
			if (deviceElement != null)
			{
				RdmModelHelper.SetAvailabililty(deviceElement, true);
				NotifyEndDeviceDiscovery(deviceElement, PortDevice, DiscoveryType.CompleteDiscovery, false);
				RdmModelHelper.FilterElementsWithNoneRegisteredInformation(deviceElementId, RdmModelManager.RunTimeModel, false);
			}

			// Move on with discovery
			StartBranchDiscovery();
		}

		/// <summary>
		/// Counts down from the DMX footprint. For a footprint of 3, the requests go to slots 2, 1
		/// and 0, then the index returns to -1 and discovery continues. A missing footprint
		/// attribute leaves -1, which goes straight to the else branch.
		/// </summary>
		private void ProcessDmxSlotDescription()
		{
			if (_dmxSlotDescriptionIndex == -1)
			{
				// Get the number of slots, nothing to do if the count is zero.
				var attr =
					RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId)
						?.GetElement("DeviceInfo")
						?.GetAttribute("DeviceInfo.DmxFootprint");
				if (attr != null)
				{
					_dmxSlotDescriptionIndex = ((DFM)attr).Value;
				}
			}

			if (_dmxSlotDescriptionIndex > 0)
			{
				NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.SlotDescription,
					(ushort)(_dmxSlotDescriptionIndex - 1),
					_currentSubDeviceIndex);
				_dmxSlotDescriptionIndex--;
			}
			else
			{
				_dmxSlotDescriptionIndex = -1;
				ProcessDiscoveredSupportedParameters();
			}
		}

		private void GetStatusMessageIdDescription()
		{
			// Check to verify we have the definition, if we don't request more information
			if (UndefinedStatusIds.Count > 0)
			{
				// Descriptions are requested one at a time; each answer removes its id and comes
				// back here.
				var statusId = UndefinedStatusIds.First();

				NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.StatusIdDescription,
					(ushort)statusId, 0);
			}
			else
			{
				// Once every id is described, each accumulated message is handed to the model with
				// its predefined id, and the list is emptied.
				foreach (var statusMessage in DiscoveredStatusMessages)
				{
					var predefinedId =
						RdmModelHelper.FindPredefinedStatusId(
							RdmModelExtensions.ToRdmModelElementId(SourceId, PortDevice), statusMessage.StatusMessageId,
							RdmModelManager.RunTimeModel);
					RdmModelHelper.ProcessReceivedStatusMessage(SourceId, PortDevice,
						new RdmStatusMessageWrapper(statusMessage, predefinedId), RdmModelManager);
				}

				DiscoveredStatusMessages.Clear();
				ProcessDiscoveredSupportedParameters();
			}
		}

		/// <summary>
		///     Processes the queue if we have one; otherwise continues with the discovery parameters.
		/// </summary>
		private void ProcessMessageQueue()
		{
			if (_queuedParameterList.Any())
			{
				GetLowPriorityQueuedParameter();
			}
			else
			{
				ProcessDiscoveredSupportedParameters();
			}
		}

		private void GetLowPriorityQueuedParameter()
		{
			// Request the next queued parameter
			var nextParemeter = _queuedParameterList.Dequeue();

			switch (nextParemeter)
			{
				case RdmParameterId.SelfTestDescription:
					ProcessSelfTestDescription();
					break;

				// STATUS_ID_DESCRIPTION is skipped here because the status message path already
				// fetches it.
				case RdmParameterId.StatusIdDescription:
					ProcessMessageQueue();
					break;

				case RdmParameterId.DmxPersonalityDescription:
					ProcessDmxPersonalityDescription();
					break;

				default:
					NFM.QueueGetRequest(SourceId, PortDevice, (ushort)nextParemeter,
						_currentSubDeviceIndex);
					break;
			}
		}

		private void ProcessSelfTestDescription()
		{
			// Requests indexes 1 through 255, one per call; the bound stops the byte from
			// wrapping. At 254 the next request goes to 255, and the call after that resets the
			// index and moves on.
			if (_selfTestIndex < 255)
			{
				_selfTestIndex++;
				NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.SelfTestDescription,
					new[] { _selfTestIndex }, _currentSubDeviceIndex);
				return;
			}

			_selfTestIndex = 0;
			ProcessMessageQueue();
		}

		private void ProcessDmxPersonalityDescription()
		{
			// For a personality count of 3, the requests go to 1, 2 and 3, and the fourth call
			// resets both fields and moves on.
			if (_dmxPersonalityIndex < _dmxPersonalityCount)
			{
				_dmxPersonalityIndex++;
				NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.DmxPersonalityDescription,
					new[] { _dmxPersonalityIndex }, _currentSubDeviceIndex);
				return;
			}

			_dmxPersonalityCount = 0;
			_dmxPersonalityIndex = 0;
			ProcessMessageQueue();
		}

		private void ProcessLockStateDescription()
		{
			var element = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId);
			var lockState = element?.GetAttribute("LockState", "LockState") as RdmLockStateEventAttribute;
			var completed = true;

			// Without a LockState attribute, the walk counts as completed at once.
			if (lockState != null)
			{
				int lockStateCount = lockState.LockStateCount;

				if (_lockStateIndex == 0)
				{
					// Lock state zero is always the unlocked state
					var description = new NGM
					{
						Description = ByteConversion.StringToByteArray("556E6C6F636B6564"),
						Index = 0
					};
					RdmModelHelper.AddLockStateDescription(element, description);
				}

				// The walk ends when the index exceeds LockStateCount; the LOCK_STATE ACK also
				// enters here, with the index still at 0.
				completed = _lockStateIndex > lockStateCount;
			}

			if (completed)
			{
				_lockStateIndex = 0;
				ProcessMessageQueue();
				return;
			}

			_lockStateIndex++;
			NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.LockStateDescription,
				new[] { _lockStateIndex }, _currentSubDeviceIndex);
		}

		/// <summary>
		/// Every caller decrements _sensorRangeIndex on each ACK, NACK or timeout, while
		/// _sensorIndex rises from 0. For a SensorCount of 2, sensor 0 is requested, the next
		/// answer leaves 1 and sensor 1 is requested, and the answer after that leaves 0, which
		/// resets both fields.
		/// </summary>
		private void ProcessSensorDefinition()
		{
			// Check to see if are collecting the next sensor definition or starting the process
			if (_sensorRangeIndex == -1)
			{
				// Get the number of sensors, nothing to do if the count is zero.
				var attr =
					RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId)
						?.GetAttribute("DeviceInfo", "DeviceInfo.SensorCount");
				if (attr != null)
				{
					_sensorRangeIndex = ((RDM)attr).Value;
				}
			}

			if (_sensorRangeIndex > 0)
			{
				_sensorIndex++;
				NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.SensorDefinition,
					new[] { (byte)_sensorIndex }, _currentSubDeviceIndex);
			}
			else
			{
				_sensorIndex = -1;
				_sensorRangeIndex = -1;
				ProcessDiscoveredSupportedParameters();
			}
		}

		private void ProcessCurrentSensorValue()
		{
			// Without a controller guid there is no element to read, so the call does nothing.
			if (_deviceModelElementId.ControllerGuid != Guid.Empty)
			{
				RdmTopologyElement element = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId);
				if (element != null)
				{
					if (_sensorRangeIndex == -1)
					{
						// Get the number of sensors and use it.
						var attr =
							element.GetAttribute("DeviceInfo", "DeviceInfo.SensorCount");
						if (attr != null)
						{
							_sensorRangeIndex = ((RDM)attr).Value;
						}
						else
						{
							Log.Error(
								$"Problem accessing RDM Discovery Domain for {SourceId.ManufacturerId}:{SourceId.DeviceId} SubDevice:{_currentSubDeviceIndex}");
						}
					}

					if (_sensorRangeIndex > 0)
					{
						_sensorIndex++;
						NFM.QueueGetRequest(SourceId, PortDevice, (ushort)RdmParameterId.SensorValue,
							new[] { (byte)_sensorIndex }, _currentSubDeviceIndex);
					}
					else
					{
						_sensorIndex = -1;
						_sensorRangeIndex = -1;
						ProcessDiscoveredSupportedParameters();
					}
				}
				else
				{
					// A missing element is only logged, and no further request is queued from
					// here.
					Log.Error(
						$"Error while discovering device {SourceId.ManufacturerId}:{SourceId.DeviceId} SubDevice:{_currentSubDeviceIndex}; model guid; {_deviceModelElementId}");
				}
			}
		}

		/// <summary>
		/// Parses a PARAMETER_DESCRIPTION payload against the current element, adds the parsed
		/// element when parsing succeeds, and then asks for the next description.
		/// </summary>
		private void ProcessSupportedParameterDescription(GPM response)
		{
			// Create the parameter
			var deviceElement = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId);
			var parameterElement = BFM.ParseParameterDescription(response.PayloadBytes, PortDevice, deviceElement);

			// Add it to the model
			if (parameterElement != null)
			{
				deviceElement.AddElement(parameterElement);
			}

			ProcessSupportedParameterDescription();
		}

		private void ProcessSupportedParameterDescription()
		{
			// Sends one description request per call; an empty queue moves on to building the read
			// queues.
			if (_parameterDescriptionList.Any())
			{
				NFM.QueueGetParameterDescription(SourceId, _parameterDescriptionList.Dequeue(), PortDevice,
					_currentSubDeviceIndex);
				return;
			}

			ProcessSupportedParameterList();
		}

		/// <summary>
		/// Removes the parameter's name from the device's SUPP element; it does nothing when the
		/// element or the SUPP element is missing.
		/// </summary>
		private void RemoveSupportedParameter(RdmParameterId parameterId)
		{
			var descriptor = RdmStaticDefs.GetParameterName(parameterId);

			var element = RdmModelManager.RunTimeModel.GetTopologyElement(_deviceModelElementId)?.GetElement("SUPP");
			element?.RemoveAttribute(descriptor);
		}
	}
}
