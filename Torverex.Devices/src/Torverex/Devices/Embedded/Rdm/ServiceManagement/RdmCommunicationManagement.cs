/*
 * Coordinates RDM discovery and scheduling around one discovery implementation. Enable creates
 * three services, wires their events to this class, builds a scheduler and a response processor on
 * top of them and hands the processor to the port management. Disable unwires and disposes the
 * services and drops both. Service events are forwarded to this class's subscribers and also drive
 * the port management: a newly found device starts a fresh response processor, and each finished
 * discovery switches the port management between the scheduler and the response processor before
 * the discovery process is started again.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logging;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Requests;
using Torverex.Devices.Embedded.Rdm.Data;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.ResponseProcessor;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Devices.Embedded.Rdm.ServiceManagement
{
    internal sealed class RdmCommunicationManagement : IDisposable
    {
        #region Fields

        /// <summary>
        /// Shared by every service, the scheduler, the response processor and the port management,
        /// which are all built around this one instance.
        /// </summary>
        private readonly RdmDeviceDiscoveryImplementation m_rdmDeviceDiscoveryImplementation;
        /// <summary>
        /// Created once in the constructor and kept across Enable and Disable; each Process call
        /// changes which processing object it drives.
        /// </summary>
        private readonly RdmPortManagement m_rdmPortManagement;

        /// <summary>
        /// Null before the first Enable and after Disable, so the scheduling methods use ?. and do
        /// nothing in those states.
        /// </summary>
        private RdmScheduler m_rdmScheduler;
        private RdmResponseProcessor m_rdmResponseProcessor;
        private RdmDeviceDiscoveryService m_deviceDiscoveryService;
        private RdmElementDiscoveryService m_rdmElementDiscoveryService;
        private RdmParameterPrioritySettingsMonitor m_rdmParameterPrioritySettingsMonitor;

        private bool m_isEnabled;

        private readonly log4net.ILog m_logger = log4net.LogManager.GetLogger("EDGE", "ENPHYR");

        #endregion Fields


        #region Construction uns Destruction
        public RdmCommunicationManagement(RdmDeviceDiscoveryImplementation deviceRdmDeviceDiscoveryImplementation)
        {
            m_rdmDeviceDiscoveryImplementation = deviceRdmDeviceDiscoveryImplementation;
            m_rdmPortManagement = new RdmPortManagement(deviceRdmDeviceDiscoveryImplementation);
        }

        /// <summary>
        /// Uninitializing first unhooks this object's handlers, so no service event reaches it
        /// while the services are disposed.
        /// </summary>
        public void Dispose()
        {
            UninitializeServices();

            m_deviceDiscoveryService?.Dispose();
            m_rdmElementDiscoveryService?.Dispose();
            m_rdmParameterPrioritySettingsMonitor?.Dispose();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Set only by Enable and Disable, so repeated calls to either are ignored.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            private set { m_isEnabled = value; }
        }

        #endregion

        #region Events

        public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RootDeviceRediscovered;
        public event EventHandler<RdmDeviceLostEventArgs> RdmDeviceLost;
        public event EventHandler<RdmDeviceDiscoveryEventArgs> RdmDeviceDiscovery;

        #endregion

        #region Methods


        /// <summary>
        /// The order matters: the services must exist before the scheduler and response processor
        /// are built from them, and the processor must exist before it is passed to Process.
        /// </summary>
        public void Enable()
        {
            if (!IsEnabled)
            {
                InitializeServices();

                m_rdmScheduler = new RdmScheduler(m_deviceDiscoveryService, m_rdmDeviceDiscoveryImplementation);
                m_rdmResponseProcessor = new RdmResponseProcessor(m_rdmElementDiscoveryService, m_rdmDeviceDiscoveryImplementation);

                m_rdmPortManagement.Process(m_rdmResponseProcessor);
                IsEnabled = true;
            }
        }


        public void Disable()
        {
            if (IsEnabled)
            {
                // Disable unhooks and disposes the services and drops the scheduler and response
                // processor that wrap them, so scheduling calls do nothing until the next Enable.
                UninitializeServices();
                m_rdmScheduler = null;
                m_rdmResponseProcessor = null;

                IsEnabled = false;
            }
        }

        /// <summary>
        /// Restarts only the port management; the services, the scheduler and the enabled state
        /// stay as they are.
        /// </summary>
        public void RestartProcessing()
        {
            m_rdmPortManagement.Restart();
        }

        /// <summary>
        /// Creates new service instances on every call and overwrites the fields. The element
        /// discovery service and the priority settings monitor are wired to the same four handlers,
        /// so discovery, rediscovery, loss and completion from either one follow one path.
        /// </summary>
        public void InitializeServices()
        {
            m_deviceDiscoveryService = new RdmDeviceDiscoveryService(m_rdmDeviceDiscoveryImplementation);
            m_deviceDiscoveryService.RdmDeviceLost += RdmDeviceIsLost;
            m_deviceDiscoveryService.NewDeviceDiscovered += NewRdmDeviceHasBeenDiscovered;

            m_rdmElementDiscoveryService = new RdmElementDiscoveryService(m_rdmDeviceDiscoveryImplementation);
            m_rdmElementDiscoveryService.RdmDeviceDiscovery += OnRdmElementDiscovery;
            m_rdmElementDiscoveryService.RootDeviceRediscovered += RootDeviceReDiscovered;
            m_rdmElementDiscoveryService.RdmDeviceLost += RdmDeviceIsLost;
            m_rdmElementDiscoveryService.DiscoveryFinished += ResponseBusinessLogicHasBeenFound;

            m_rdmParameterPrioritySettingsMonitor = new RdmParameterPrioritySettingsMonitor(m_rdmDeviceDiscoveryImplementation);
            m_rdmParameterPrioritySettingsMonitor.RdmDeviceDiscovery += OnRdmElementDiscovery;
            m_rdmParameterPrioritySettingsMonitor.RootDeviceRediscovered += RootDeviceReDiscovered;
            m_rdmParameterPrioritySettingsMonitor.RdmDeviceLost += RdmDeviceIsLost;
            m_rdmParameterPrioritySettingsMonitor.DiscoveryFinished += ResponseBusinessLogicHasBeenFound;
        }

        /// <summary>
        /// Each service is unhooked before it is disposed, and a service that was never created is
        /// skipped.
        /// </summary>
        public void UninitializeServices()
        {
            if (m_deviceDiscoveryService != null)
            {
                m_deviceDiscoveryService.RdmDeviceLost -= RdmDeviceIsLost;
                m_deviceDiscoveryService.NewDeviceDiscovered -= NewRdmDeviceHasBeenDiscovered;

                m_deviceDiscoveryService.Dispose();
            }

            if (m_rdmElementDiscoveryService != null)
            {
                m_rdmElementDiscoveryService.RdmDeviceDiscovery -= OnRdmElementDiscovery;
                m_rdmElementDiscoveryService.RootDeviceRediscovered -= RootDeviceReDiscovered;
                m_rdmElementDiscoveryService.RdmDeviceLost -= RdmDeviceIsLost;
                m_rdmElementDiscoveryService.DiscoveryFinished -= ResponseBusinessLogicHasBeenFound;

                m_rdmElementDiscoveryService.Dispose();
            }

            if (m_rdmParameterPrioritySettingsMonitor != null)
            {
                m_rdmParameterPrioritySettingsMonitor.RdmDeviceDiscovery -= OnRdmElementDiscovery;
                m_rdmParameterPrioritySettingsMonitor.RootDeviceRediscovered -= RootDeviceReDiscovered;
                m_rdmParameterPrioritySettingsMonitor.RdmDeviceLost -= RdmDeviceIsLost;
                m_rdmParameterPrioritySettingsMonitor.DiscoveryFinished -= ResponseBusinessLogicHasBeenFound;

                m_rdmParameterPrioritySettingsMonitor.Dispose();
            }
        }

        public void StartScheduling(IRdmCommunicationManagementRequest rdmRequestInfo, RdmSchedulerPriority priority)
        {
            m_rdmScheduler?.AddSingleOrder(rdmRequestInfo, priority);
        }

        /// <summary>
        /// While disabled this returns false without consulting any scheduler.
        /// </summary>
        public bool WasApplied(IRdmCommunicationManagementRequest rdmRequestInfo)
        {
            return m_rdmScheduler != null && m_rdmScheduler.WasApplied(rdmRequestInfo);
        }

        public void CancelRequest(IRdmCommunicationManagementRequest rdmRequestInfo)
        {
            m_rdmScheduler?.CancelRequest(rdmRequestInfo);
        }

        public void UpdateRdmElementSchedulingPriority(IRdmCommunicationManagementRequest rdmRequestInfo, RdmSchedulerPriority priority)
        {
            m_rdmScheduler?.UpdatePriority(rdmRequestInfo, priority);
        }

        public void StartScheduling(List<RdmElementRequest> rdmRequestInfoList)
        {
            m_rdmScheduler?.AddSingleOrderList(rdmRequestInfoList);
        }

        /// <summary>
        /// Hands the current response processor to the port management, then starts the discovery
        /// process.
        /// </summary>
        public void DiscoverFixture()
        {
            m_rdmPortManagement.Process(m_rdmResponseProcessor);
            m_rdmDeviceDiscoveryImplementation.StartProcess();
        }

        /// <summary>
        /// Wraps the single command in an AsapRequestContainer bound to the shared discovery
        /// implementation and queues it at InstantOnce priority.
        /// </summary>
        public void SendCommand(IRdmDeviceId recipient, IRdmCommand command)
        {
            m_rdmScheduler?.AddSingleOrder(new AsapRequestContainer(recipient, command, m_rdmDeviceDiscoveryImplementation), RdmSchedulerPriority.InstantOnce);
        }

        #endregion

        #region EventHandling

        private void RootDeviceReDiscovered(object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            RootDeviceRediscovered?.Invoke(sender, e);
        }

        /// <summary>
        /// On a completed discovery of a root device that has both a manufacturer id and a device
        /// id, the fixture is blacked out when the discovery was automatic or the device had been
        /// lost. The event is forwarded in every case, with this object as the sender instead of
        /// the originating service.
        /// </summary>
        private void OnRdmElementDiscovery(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                // The cast requires every element id reaching this handler to implement
                // IRdmTopologyElementId; any other id type throws InvalidCastException.
                IRdmTopologyElementId rdmTopologyElementId = (IRdmTopologyElementId) e.Element.Id;

                if (rdmTopologyElementId.TargetModelElement == RdmModelElementTarget.RootDevice)
                {
                    if (rdmTopologyElementId.ManufacturerId.HasValue)
                    {
                        if (rdmTopologyElementId.DeviceId.HasValue)
                        {
                            RdmUniqueId fixtureRdmIdentifier = new RdmUniqueId(rdmTopologyElementId.ManufacturerId.Value, rdmTopologyElementId.DeviceId.Value);

                            if (e.DiscoveryType == RdmDeviceDiscoveryType.Auto || e.DeviceWasLost)
                            {
                                m_deviceDiscoveryService.BlackOutFixture(fixtureRdmIdentifier);
                            }
                        }
                    }
                }
            }

            RdmDeviceDiscovery?.Invoke(this, e);
        }

        /// <summary>
        /// Starts a processing pass with a new response processor built on the priority settings
        /// monitor, not on the element discovery service that Enable uses. fixtureId is not read.
        /// </summary>
        private void NewRdmDeviceHasBeenDiscovered(object sender, RdmIdentifier fixtureId)
        {
            m_logger.Debug(@"NewRdmDeviceHasBeenDiscovered part for unicasting Discovery");

            m_rdmPortManagement.Process(new RdmResponseProcessor(m_rdmParameterPrioritySettingsMonitor, m_rdmDeviceDiscoveryImplementation));
        }

        /// <summary>
        /// Wired to all three services. A null argument or an invalid identifier is dropped.
        /// Otherwise subscribers are told of the loss first, then the device is blacked out, and
        /// any discovery process aimed at it or its children is discarded.
        /// </summary>
        private void RdmDeviceIsLost(object sender, RdmDeviceLostEventArgs e)
        {
            if(e != null)
            {
                if (e.Identifier.IsValid)
                {
                    RdmDeviceLost?.Invoke(sender, e);

                    m_deviceDiscoveryService.BlackOutFixture(e.Identifier);
                    m_rdmElementDiscoveryService.DiscardDiscoveryProcessIfItsTargetIsOrIsAChildOf(e.Identifier);
                }
            }
        }

        /// <summary>
        /// Compares the port management's DiscoveryType with the scheduler by reference. When they
        /// are the same object, the response processor is processed next; otherwise the scheduler
        /// is. Finished discoveries from either service therefore alternate what the port
        /// management drives.
        /// </summary>
        private void ResponseBusinessLogicHasBeenFound(object sender, EventArgs eventArgs)
        {
            if (ReferenceEquals(m_rdmPortManagement.DiscoveryType, m_rdmScheduler))
            {
                m_rdmPortManagement.Process(m_rdmResponseProcessor);
            }
            else
            {
                m_rdmPortManagement.Process(m_rdmScheduler);
            }

            // Runs after either branch, so every finished discovery starts the discovery process
            // again.
            m_rdmDeviceDiscoveryImplementation.StartProcess();
        }

        #endregion
    }
}
