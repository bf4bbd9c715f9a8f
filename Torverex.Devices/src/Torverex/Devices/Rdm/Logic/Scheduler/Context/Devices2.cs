/*
 * Turns RDM replies arriving on one port device into runtime-model updates, follow-up requests to
 * the port's Engine, and DeviceLost and Updated events. RdmContextHolder passes each request/reply
 * pair to the current RdmContext. RdmDeviceContext sorts replies by response kind, then by the S
 * field of the message struct, and hands each to its own handler. Status messages are buffered per
 * unique id until every status id in them has a description; only then are they published. The
 * context also listens to the runtime model: it cancels pending requests when a topology element
 * is removed, and sends a set request when an attribute changes outside this code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A;
using log4net;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Context
{
	internal abstract class RdmContext : IDisposable
	{
		/// <summary>
		/// The model manager is read once through PortDevice's controller chain, so that chain must
		/// already be resolved when a context is built.
		/// </summary>
		protected RdmContext(NTY portDevice)
		{
			this.portDevice = portDevice;
			this.rdmModelManager = this.PortDevice.RdmControllerDevice.RdmManager.RdmModelManager;
		}

		protected NTY PortDevice
		{
			get
			{
				return this.portDevice;
			}
		}

		protected RdmModelManager RdmModelManager
		{
			get
			{
				return this.rdmModelManager;
			}
		}

		protected static ILog SchedulerLog
		{
			get
			{
				// Created on first use and then cached in a static field shared by every context;
				// both loggers use the "RdmError" repository.
				return RdmContext.schedulerLog ?? (RdmContext.schedulerLog = LogManager.GetLogger("FixtureScheduler", "RdmError"));
			}
		}

		protected static ILog ManagementLog
		{
			get
			{
				return RdmContext.managementLog ?? (RdmContext.managementLog = LogManager.GetLogger("RdmManagement", "RdmError"));
			}
		}

		public event EventHandler<RdmDeviceLostEventArgs> DeviceLost;

		public event EventHandler Updated;

		/// <summary>
		/// Does nothing by default; subclasses override it to add setup after construction.
		/// </summary>
		public virtual void Initialize()
		{
		}

		public abstract void Dispose();

		public abstract void Reset();

		public abstract void HandleResponse(XEY request, QEY response);

		protected virtual void OnUpdated()
		{
			EventHandler eventHandler = this.Updated;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		protected virtual void OnDeviceLost(RdmDeviceLostEventArgs rdmDeviceLostEventArgs)
		{
			EventHandler<RdmDeviceLostEventArgs> eventHandler = this.DeviceLost;
			if (eventHandler != null)
			{
				eventHandler(this, rdmDeviceLostEventArgs);
			}
		}

		private readonly NTY portDevice;

		private readonly RdmModelManager rdmModelManager;

		protected static bool staticFlag;

		private static ILog schedulerLog;

		private static ILog managementLog;
	}

	internal sealed partial class RdmDeviceContext : RdmContext
	{
		/// <summary>
		/// Subscribes to three runtime-model events, so Dispose must be called to unsubscribe them.
		/// </summary>
		public RdmDeviceContext(NTY portDevice)
			: base(portDevice)
		{
			this.pendingRequests = new Dictionary<RdmIdentifier, List<ATY>>();
			this.unresolvedStatusIds = new HashSet<RdmStatusMessageId>();
			this.statusMessages = new Dictionary<RdmUniqueId, List<RdmStatusMessage>>();
			this.identifierMonitor = new KTY(base.RdmModelManager.RunTimeModel);
			base.RdmModelManager.RunTimeModel.RdmAttributeChanged += this.OnAttributeChanged;
			base.RdmModelManager.RunTimeModel.TopologyElementChanged += this.OnTopologyElementChanged;
			base.RdmModelManager.RunTimeModel.PriorityChanged += this.OnPriorityChanged;
		}

		/// <summary>
		/// Subscriptions go straight to identifierMonitor; this context keeps no list of its own
		/// handlers.
		/// </summary>
		public event EventHandler<RdmIdentifier> FixtureChanged
		{
			add
			{
				this.identifierMonitor.K += value;
			}
			remove
			{
				this.identifierMonitor.K -= value;
			}
		}

		/// <summary>
		/// Hides the base Updated event, so handlers on this type and handlers on RdmContext are
		/// separate lists; HandleResponse raises both.
		/// </summary>
		public new event EventHandler Updated;

		public override void Dispose()
		{
			// The disposed flag makes a second Dispose do nothing, so handlers are never
			// unsubscribed twice.
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
			this.identifierMonitor.Dispose();
			base.RdmModelManager.RunTimeModel.RdmAttributeChanged -= this.OnAttributeChanged;
			base.RdmModelManager.RunTimeModel.TopologyElementChanged -= this.OnTopologyElementChanged;
			base.RdmModelManager.RunTimeModel.PriorityChanged -= this.OnPriorityChanged;
		}

		public override void Reset()
		{
		}

		/// <summary>
		/// A null reply is ignored, and so is any response kind other than GetNoData and S.
		/// GetNoData means no reply came for the request, which is reported as a lost device.
		/// </summary>
		public override void HandleResponse(XEY request, QEY response)
		{
			if (response == null)
			{
				return;
			}
			MXY responseKind = response.ResponseKind;
			if (responseKind != MXY.GetNoData)
			{
				if (responseKind != MXY.S)
				{
					return;
				}
				BEY message = (BEY)response.MessageStruct;
				switch ((SXY)message.S)
				{
				case SXY.K:
					this.HandleAck(response, message, request);
					break;
				case SXY.S:
					this.HandleAckOverflow(response, message, request);
					break;
				case SXY.M:
					this.HandleNack(response, message, request);
					break;
				case SXY.D:
					this.HandleAckTimer(response, message, request);
					break;
				default:
					RdmContext.ManagementLog.Error("Unrecognized response kind after valid RDM response.");
					break;
				}
				// Subscribers are told after every valid reply, even one whose kind was not
				// recognized; those of the base event too.
				this.OnUpdated();
				EventHandler eventHandler = this.Updated;
				if (eventHandler == null)
				{
					return;
				}
				eventHandler(this, EventArgs.Empty);
				return;
			}
			else
			{
				RdmUniqueId rdmUniqueId = new RdmUniqueId(request.RequestStruct.bu);
				ushort subDevice = request.RequestStruct.bw;
				// No loss is raised for broadcast requests or discovery branch and unmute
				// requests, since these need not produce a reply from any single device.
				if (rdmUniqueId.IsBroadcast() || request.RequestStruct.bz == RdmParameterId.DiscoveryUniqueBranch || request.RequestStruct.bz == RdmParameterId.DiscoveryUnmute)
				{
					return;
				}
				// The identifier is built from the request's unique id and sub-device, not from
				// any reply.
				this.OnDeviceLost(new RdmDeviceLostEventArgs(rdmUniqueId.ToFixtureIdentifier(new ushort?(subDevice)), base.PortDevice));
				return;
			}
		}

		/// <summary>
		/// Removes the fixture's pending request list and passes that list to the Engine. The lock
		/// is re-entrant, so the recursive calls for child fixtures of a root device can take it
		/// again without deadlock. Children are processed only when the root itself has an entry,
		/// and they are removed before the root's own entry.
		/// </summary>
		internal void RemoveRequests(RdmIdentifier fixtureIdentifier)
		{
			lock (this.pendingRequests)
			{
				List<ATY> list;
				if (this.pendingRequests.TryGetValue(fixtureIdentifier, out list))
				{
					if (fixtureIdentifier.IsRootDevice)
					{
						RdmTopologyElement topologyElement = base.RdmModelManager.RunTimeModel.GetTopologyElement(fixtureIdentifier.D(base.PortDevice));
						if (topologyElement != null)
						{
							foreach (RdmModelElementId childId in topologyElement.ReadOnlyChildrenCollection.Keys)
							{
								RdmIdentifier? childIdentifier = ((IRdmTopologyElementId)childId).ToFixtureIdentifier();
								if (childIdentifier != null)
								{
									this.RemoveRequests(childIdentifier.Value);
								}
							}
						}
					}
					this.pendingRequests.Remove(fixtureIdentifier);
					base.PortDevice.Engine.K(list);
				}
			}
		}

		/// <summary>
		/// Builds the polling requests for one topology element, each paired with a scheduler
		/// priority. A null element or a non-device element gives an empty list. Any parameter
		/// whose priority resolves to null is left out.
		/// </summary>
		private static ICollection<Tuple<ITY, RdmSchedulerPriority>> CreateRequests(RdmTopologyElement topologyElement, NTY portDevice)
		{
			List<Tuple<ITY, RdmSchedulerPriority>> list = new List<Tuple<ITY, RdmSchedulerPriority>>();
			if (topologyElement != null && topologyElement.Id.IsDevice())
			{
				List<RdmParameterId> supportedParameterList = RdmModelHelper.GetSupportedParameterList(topologyElement, true, false);
				RdmIdentifier? fixtureIdentifier = ((IRdmTopologyElementId)topologyElement.Id).ToFixtureIdentifier();
				if (fixtureIdentifier != null)
				{
					foreach (RdmParameterId parameterId in supportedParameterList)
					{
						RdmWellKnownParameterDefinition entry = topologyElement.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(parameterId);
						RdmSchedulerPriority? priority = null;
						if (entry != null)
						{
							priority = FTY.K(entry.DefaultSchedulerPriority);
						}
						// Queued-message and status-message requests take their priority from the
						// lookup table's default, so they are skipped when the lookup has no
						// entry.
						if (parameterId == RdmParameterId.QueuedMesssage)
						{
							if (priority != null)
							{
								list.Add(new Tuple<ITY, RdmSchedulerPriority>(new FHY(fixtureIdentifier.Value, portDevice, RdmStatusMessageType.Advisory, 0), priority.Value));
							}
							continue;
						}
						if (parameterId == RdmParameterId.StatusMessages)
						{
							if (priority != null)
							{
								list.Add(new Tuple<ITY, RdmSchedulerPriority>(new VHY(fixtureIdentifier.Value, portDevice, RdmStatusMessageType.Advisory), priority.Value));
							}
							continue;
						}
						// Other parameters are polled only when the element holds a matching child
						// element, and the priority comes from that child element.
						string identifierByPid = RdmStaticDefs.GetIdentifierByPid(parameterId);
						RdmElement element = topologyElement.GetElement(identifierByPid);
						if (element == null)
						{
							continue;
						}
						priority = FTY.K(FTY.K(element));
						if (priority != null)
						{
							list.Add(new Tuple<ITY, RdmSchedulerPriority>(new RHY(fixtureIdentifier.Value, portDevice, parameterId), priority.Value));
						}
					}
					// Adds one NHY request for each element under this prefix that has both a JUY
					// attribute and a non-null priority.
					foreach (RdmElement sensorElement in topologyElement.GetElementsByPrefix("\ufeff\ufeffŔﾀ"))
					{
						JUY sensorIdentifier = sensorElement.GetAttribute("\uff00\uff00ōﾀ") as JUY;
						RdmSchedulerPriority? sensorPriority = FTY.K(sensorElement.Priority);
						if (sensorPriority != null && sensorIdentifier != null)
						{
							list.Add(new Tuple<ITY, RdmSchedulerPriority>(new NHY(fixtureIdentifier.Value, portDevice, sensorIdentifier.Value), sensorPriority.Value));
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Only when response.K equals 2 is the first payload word read and multiplied by 100, for
		/// example 5 becomes 500. That value goes to a queued-message request scheduled InstantOnce
		/// for the root device of the message.
		/// </summary>
		private void HandleAckTimer(QEY response, BEY message, XEY request)
		{
			if (response.K == 2)
			{
				int num = (int)ByteConversion.ToUInt16(response.PayloadBytes, 0);
				num *= 100;
				FHY queuedMessageRequest = new FHY(message.bv.ToFixtureIdentifier(default(ushort?)), base.PortDevice, RdmStatusMessageType.Advisory, num);
				base.PortDevice.Engine.K(queuedMessageRequest, RdmSchedulerPriority.InstantOnce);
			}
		}

		/// <summary>
		/// Logs a NACK and adjusts state for some reasons. For a set, the model is told about the
		/// rejected parameter whatever the reason is.
		/// </summary>
		private void HandleNack(QEY response, BEY message, XEY request)
		{
			ILog logger = RdmContext.SchedulerLog;
			RdmModelElementId rdmModelElementId = message.K(base.PortDevice);
			RdmNackReason? rdmNackReason = null;
			if (response.K == 2)
			{
				// The two payload bytes are given to ToUInt16 in reverse order.
				rdmNackReason = new RdmNackReason?((RdmNackReason)ByteConversion.ToUInt16(new byte[]
				{
					response.PayloadBytes[1],
					response.PayloadBytes[0]
				}, 0));
			}
			if (message.bx == KXY.SetResponse)
			{
				RdmModelHelper.K(rdmModelElementId, message.bz, base.RdmModelManager.RunTimeModel);
			}
			string text = "No description for NACK code(s) ";
			if (rdmNackReason != null)
			{
				// The enum name is used as the text by default. The two set cases below replace it
				// and move the entry to the management log instead of the scheduler log.
				text = System.Enum.GetName(typeof(RdmNackReason), rdmNackReason.Value);
				if (message.bx == KXY.SetResponse)
				{
					if (rdmNackReason.Value == RdmNackReason.DataOutOfRange && message.bz == RdmParameterId.LockState)
					{
						text = "Unsupported lock";
						logger = RdmContext.ManagementLog;
					}
					else if (rdmNackReason.Value == RdmNackReason.WriteProtect)
					{
						text = "Write protected for parameter id";
						logger = RdmContext.ManagementLog;
					}
					else if (rdmNackReason.Value == RdmNackReason.SubDeviceOutOfRange && base.RdmModelManager.RunTimeModel.GetTopologyElement(rdmModelElementId) != null)
					{
						RdmIdentifier? rdmIdentifier = ((IRdmTopologyElementId)rdmModelElementId).ToFixtureIdentifier();
						if (rdmIdentifier != null)
						{
							this.OnDeviceLost(new RdmDeviceLostEventArgs(rdmIdentifier.Value, base.PortDevice));
						}
					}
				}
			}
			int? subDeviceIndex = rdmModelElementId.SubDeviceIndex;
			// A missing sub-device index is logged as 0.
			int valueOrDefault = subDeviceIndex.GetValueOrDefault();
			string text2;
			if (message.bx != KXY.SetResponse)
			{
				text2 = string.Format("Received NACK Response for Get {0}.{1}.{2} with error message {3}. In response to request ParameterId: {4}.", new object[]
				{
					rdmModelElementId.ManufacturerId,
					rdmModelElementId.DeviceId,
					valueOrDefault,
					text,
					message.bz.ToFriendlyString()
				});
			}
			else
			{
				// The placeholder order differs from the Get message: here {3} is the parameter id
				// and {4} is the reason text.
				text2 = string.Format("Received NACK Response for Set {0}.{1}.{2}. Error message: {3} for ParameterId: {4}.", new object[]
				{
					rdmModelElementId.ManufacturerId,
					rdmModelElementId.DeviceId,
					valueOrDefault,
					message.bz.ToFriendlyString(),
					text
				});
			}
			logger.Error(text2);
		}

		/// <summary>
		/// Handles ACK_OVERFLOW replies, which carry one part of a larger answer. Each part is
		/// merged into the model or buffered, then the same parameter is requested again through
		/// VTY.
		/// </summary>
		private void HandleAckOverflow(QEY response, BEY message, XEY request)
		{
			RdmModelElementId rdmModelElementId = message.K(base.PortDevice);
			RdmUniqueId rdmUniqueId = new RdmUniqueId(message.bv);
			switch (message.bz)
			{
			case RdmParameterId.SupportedParameters:
				RdmModelHelper.K(rdmModelElementId, response, base.RdmModelManager);
				VTY.K(rdmUniqueId, base.PortDevice, message.bw);
				return;
			case RdmParameterId.ProxiedDevices:
			case RdmParameterId.SlotInfo:
			case RdmParameterId.DefaultSlotValue:
			case RdmParameterId.ProductDetailIdList:
			case RdmParameterId.LanguageCapabilities:
				RdmModelHelper.K(rdmModelElementId, response, base.RdmModelManager);
				VTY.M(rdmUniqueId, base.PortDevice, (ushort)message.bz, message.bw);
				return;
			case RdmParameterId.StatusMessages:
			{
				// Status messages from each part are appended to the buffer for that device and
				// published later, by HandleAck, once the full set has arrived.
				RdmStatusMessage[] array = BTY.K(response);
				if (array != null)
				{
					if (!this.statusMessages.ContainsKey(rdmUniqueId))
					{
						this.statusMessages[rdmUniqueId] = new List<RdmStatusMessage>();
					}
					this.statusMessages[rdmUniqueId].AddRange(array);
				}
				VTY.K(rdmUniqueId, base.PortDevice, (ushort)message.bz, request.Payload, 0);
				return;
			}
			default:
			{
				ILog log = RdmContext.SchedulerLog;
				int? subDeviceIndex = rdmModelElementId.SubDeviceIndex;
				log.Error(string.Format("Unexpected set response to handle. Unique Id {0}.{1}.{2} supported for {3}", new object[]
				{
					rdmModelElementId.ManufacturerId,
					rdmModelElementId.DeviceId,
					subDeviceIndex ?? 0,
					message.bz.ToFriendlyString()
				}));
				return;
			}
			}
		}

		/// <summary>
		/// Handles full ACKs. Status messages and status-id descriptions run the status resolution
		/// loop; other parameters are written to the model. A non-zero message.O on any ACK also
		/// schedules a queued-message request.
		/// </summary>
		private void HandleAck(QEY response, BEY message, XEY request)
		{
			RdmModelElementId rdmModelElementId = message.K(base.PortDevice);
			RdmUniqueId rdmUniqueId = message.bv.ToUniqueId();
			RdmIdentifier? rdmIdentifier = ((IRdmTopologyElementId)rdmModelElementId).ToFixtureIdentifier();
			switch (message.bz)
			{
			case RdmParameterId.StatusMessages:
			{
				RdmStatusMessage[] array = BTY.K(response);
				// Each status-messages ACK restarts resolution: ids left over from an earlier
				// round are dropped before the new ones are collected.
				this.unresolvedStatusIds.Clear();
				if (array != null)
				{
					if (!this.statusMessages.ContainsKey(rdmUniqueId))
					{
						this.statusMessages[rdmUniqueId] = new List<RdmStatusMessage>();
					}
					this.statusMessages[rdmUniqueId].AddRange(BTY.K(response));
					foreach (RdmStatusMessage rdmStatusMessage in this.statusMessages[rdmUniqueId])
					{
						// An id is marked unresolved when it has no predefined description or when
						// the model cannot give one for this device.
						if (RdmStatusMessageIdDescription.FindPredefinedStatusId(rdmStatusMessage.StatusMessageId) == null || RdmModelHelper.K(rdmUniqueId.K(base.PortDevice), rdmStatusMessage.StatusMessageId, base.RdmModelManager.RunTimeModel) == null)
						{
							this.unresolvedStatusIds.Add(rdmStatusMessage.StatusMessageId);
						}
					}
				}
				this.ProcessStatusMessages(rdmUniqueId);
				break;
			}
			case RdmParameterId.StatusIdDescription:
				if (this.unresolvedStatusIds.Count > 0)
				{
					// This assumes the reply answers the id that ProcessStatusMessages asked
					// about. It holds only while the set has not changed between the request and
					// the reply, because First() returns the same element of an unchanged set.
					RdmStatusMessageId rdmStatusMessageId = this.unresolvedStatusIds.First<RdmStatusMessageId>();
					RdmModelHelper.K(rdmModelElementId, response, rdmStatusMessageId, base.RdmModelManager);
					this.unresolvedStatusIds.Remove(rdmStatusMessageId);
				}
				this.ProcessStatusMessages(rdmUniqueId);
				break;
			default:
				switch (message.bx)
				{
				case KXY.GetResponse:
					RdmModelHelper.K(rdmModelElementId, response, base.RdmModelManager);
					// A ProxiedDeviceCount reply is checked further only when response.K is 3 and
					// the flag in the payload struct is set.
					if (message.bz == RdmParameterId.ProxiedDeviceCount && response.K == 3 && ByteConversion.ReadStructFromBytes<TEY>(response.PayloadBytes).K)
					{
						VTY.M(rdmUniqueId, base.PortDevice, 4096, 0);
					}
					break;
				case KXY.SetResponse:
				{
					RdmModelHelper.K(rdmModelElementId, response, message, base.RdmModelManager);
					// After a successful set, the parameter is read back unless it is write-only.
					// That way the model shows the device's actual value.
					RdmAccessibilityClass? rdmAccessibilityClass = RdmModelHelper.K(message.bz, rdmModelElementId, base.RdmModelManager);
					if (rdmAccessibilityClass != null && !rdmAccessibilityClass.Value.IsWriteOnly() && rdmIdentifier != null)
					{
						base.PortDevice.Engine.K(new RHY(rdmIdentifier.Value, base.PortDevice, message.bz), RdmSchedulerPriority.InstantOnce);
					}
					break;
				}
				}
				break;
			}
			if (message.O > 0U && rdmIdentifier != null)
			{
				FHY queuedMessageRequest = new FHY(rdmIdentifier.Value, base.PortDevice, RdmStatusMessageType.Advisory, 0);
				base.PortDevice.Engine.K(queuedMessageRequest, RdmSchedulerPriority.InstantOnce);
			}
		}

		/// <summary>
		/// Returns the run of characters after the last space, parsed as an int: "Slot 12" gives 12
		/// and "12" gives 12. It returns -1 when the text is null or empty, or when that run does
		/// not parse, as in "Slot x".
		/// </summary>
		private static int ParseTrailingNumber(string text)
		{
			char c = ' ';
			if (!string.IsNullOrEmpty(text))
			{
				string text2 = string.Empty;
				for (int i = text.Length - 1; i >= 0; i--)
				{
					if (text[i] == c)
					{
						break;
					}
					text2 = text[i].ToString() + text2;
				}
				int num;
				if (int.TryParse(text2, out num))
				{
					return num;
				}
			}
			return -1;
		}

		/// <summary>
		/// Only removals matter here; a removed fixture's requests are cancelled, and for a root
		/// device its children's requests are cancelled too.
		/// </summary>
		private void OnTopologyElementChanged(object sender, RdmModelTopologyElementChangedEventArgs e)
		{
			if (e.EventType != RdmModelEventType.Removed)
			{
				return;
			}
			RdmIdentifier? rdmIdentifier = ((IRdmTopologyElementId)e.ModelElementId).ToFixtureIdentifier();
			if (rdmIdentifier != null)
			{
				this.RemoveRequests(rdmIdentifier.Value);
			}
		}

		/// <summary>
		/// Reacts only to a Changed event on a non-null attribute under this port device. Changes
		/// marked FromInternal are skipped, so values written from device replies do not trigger
		/// another set.
		/// </summary>
		private void OnAttributeChanged(object sender, RdmModelAttributeChangedEventArgs e)
		{
			if (e.EventType != RdmModelEventType.Changed)
			{
				return;
			}
			RdmAttributeBase modelElement = e.ModelElement;
			if (modelElement == null)
			{
				return;
			}
			if (e.FromInternal)
			{
				return;
			}
			if (!e.IsChildOf(base.PortDevice.K()))
			{
				return;
			}
			ATY requestMessage = SHY.K(modelElement, base.PortDevice);
			// The request is sent only when ITY.S returns true for it compared with null.
			if (ITY.S(requestMessage, null))
			{
				try
				{
					base.PortDevice.Engine.K(requestMessage, RdmSchedulerPriority.InstantOnce);
				}
				catch (Exception ex)
				{
					// The failure is logged using the identity of the attribute's grandparent
					// element; the exception is not rethrown.
					IRdmTopologyElementId rdmTopologyElementId = (IRdmTopologyElementId)modelElement.Parent.Parent.Id;
					RdmContext.SchedulerLog.Error(string.Format("Failed to Set Remote Attribute for {0}.{1}.{2}: {3}", new object[]
					{
						rdmTopologyElementId.ManufacturerId,
						rdmTopologyElementId.DeviceId,
						rdmTopologyElementId.SubDeviceIndex ?? 0,
						ex.Message
					}), ex);
				}
			}
		}

		/// <summary>
		/// Asks for the first unresolved status id and stops there; each StatusIdDescription ACK
		/// comes back here, so ids are resolved one at a time. When none are left, each buffered
		/// message is published with its description.
		/// </summary>
		private void ProcessStatusMessages(RdmUniqueId rdmUniqueId)
		{
			if (this.unresolvedStatusIds.Count > 0)
			{
				RdmStatusMessageId rdmStatusMessageId = this.unresolvedStatusIds.First<RdmStatusMessageId>();
				VTY.M(rdmUniqueId, base.PortDevice, 12544, (ushort)rdmStatusMessageId, 0);
				return;
			}
			List<RdmStatusMessage> pendingStatusMessages;
			if (!this.statusMessages.TryGetValue(rdmUniqueId, out pendingStatusMessages))
			{
				return;
			}
			foreach (RdmStatusMessage rdmStatusMessage in pendingStatusMessages)
			{
				RdmStatusMessageIdDescription rdmStatusMessageIdDescription = RdmModelHelper.K(rdmUniqueId.K(base.PortDevice), rdmStatusMessage.StatusMessageId, base.RdmModelManager.RunTimeModel);
				RdmModelHelper.K(rdmUniqueId, base.PortDevice, new RdmStatusMessageWrapper(rdmStatusMessage, rdmStatusMessageIdDescription), base.RdmModelManager);
			}
			// This device's buffered messages are dropped after publishing so its next round starts
			// empty.
			this.statusMessages.Remove(rdmUniqueId);
		}

		/// <summary>
		/// Pending request lists per fixture; every access here takes a lock on this dictionary.
		/// </summary>
		private readonly Dictionary<RdmIdentifier, List<ATY>> pendingRequests;

		/// <summary>
		/// Status ids still waiting for a description in the current resolution round.
		/// </summary>
		private readonly HashSet<RdmStatusMessageId> unresolvedStatusIds;

		/// <summary>
		/// Status messages buffered per device until their ids are resolved.
		/// </summary>
		private readonly Dictionary<RdmUniqueId, List<RdmStatusMessage>> statusMessages;

		private readonly KTY identifierMonitor;

		private bool disposed;
	}

	/// <summary>
	/// Holds the active context. When none is set, Reset and HandleResponse do nothing.
	/// </summary>
	internal sealed class RdmContextHolder
	{
		public RdmContext Context
		{
			get
			{
				return this.context;
			}
		}

		public void SetContext(RdmContext rdmContext)
		{
			this.context = rdmContext;
		}

		public void Reset()
		{
			RdmContext rdmContext = this.context;
			if (rdmContext == null)
			{
				return;
			}
			rdmContext.Reset();
		}

		internal void HandleResponse(XEY request, QEY response)
		{
			// The field is read once, so the null check and the call use the same instance.
			RdmContext rdmContext = this.context;
			if (rdmContext == null)
			{
				return;
			}
			rdmContext.HandleResponse(request, response);
		}

		private RdmContext context;
	}
}
