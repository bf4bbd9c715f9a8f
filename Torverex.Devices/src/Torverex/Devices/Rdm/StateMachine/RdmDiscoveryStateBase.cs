/*
 * Abstract base for one step of RDM discovery on a port. Subclasses implement ProcessState and
 * HandleRdmResponse, and report results through the protected raisers for RdmDiscoveryCompleted
 * and RdmDeviceLost.
 */
using System;
using log4net;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.StateMachine
{
    /// <summary>
    /// Represents a state in the RDM discovery process
    /// </summary>
    abstract class RdmDiscoveryStateBase : IDisposable
    {
        #region Constants & Other

        /// <summary>
        /// Logging guarded by this check stays off unless the value is changed here.
        /// </summary>
        protected const bool DebugLoggingEnabled = false;
        private static ILog _log;
        private static ILog _notify;

        #endregion Constants & Other

        #region Constructors

        protected RdmDiscoveryStateBase(RdmPortDevice portDevice)
        {
            PortDevice = portDevice;
            // The model manager is looked up once through the port's controller chain, so every
            // link must already be set when a state is built, or construction throws.
            RdmModelManager = PortDevice.RdmControllerDevice.RdmManager.RdmModelManager;
        }
        #endregion  

        #region Properties

        protected RdmPortDevice PortDevice { get; }

        protected RdmModelManager RdmModelManager { get; }
        protected static ILog Log
        {
            // Created on first use, then cached in a static field that all states share.
            get { return _log ?? (_log = LogManager.GetLogger("Log", "RDM")); }
        }
        protected static ILog Notify
        {
            get { return _notify ?? (_notify = LogManager.GetLogger("Notify", "RDM")); }
        }
        #endregion

        #region Events

        public event EventHandler<RdmDeviceLostEventArgs> RdmDeviceLost;
        public event EventHandler RdmDiscoveryCompleted;
        #endregion

        #region Methods

        public abstract void Dispose();


        /// <summary>
        /// Does nothing by default, so overriding it is optional.
        /// </summary>
        public virtual void ResetState()
        {
        }

        public abstract void ProcessState();

        public abstract void HandleRdmResponse(RdmRequest request, RdmResponse response);

        #endregion Methods

        #region Event Raisers

        protected virtual void RaiseDiscoveryCompleted()
        {
            // With no subscribers, raising does nothing.
            RdmDiscoveryCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseRdmDeviceLost(RdmDeviceLostEventArgs e)
        {
            RdmDeviceLost?.Invoke(this, e);
        }
        #endregion Event Raisers
    }
}
