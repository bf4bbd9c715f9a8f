/*
 * Runs an application update through the frontend: it asks whether an update exists, lets the
 * frontend prepare it, then shuts down, deinitializes the core and starts the update.
 */
using System;
using Torverex.Contracts.Internal;

namespace SympholightCore
{
    public class ApplicationUpdate : IApplicationUpdate
    {
        private readonly AppConfiguration.ISympholightFrontend _frontend;
        private AppConfiguration.CoreLifetimeManager _coreLifetimeManager;

        public ApplicationUpdate(AppConfiguration.ISympholightFrontend frontend)
        {
            if (frontend == null)
            {
                throw new ArgumentNullException("frontend");
            }

            _frontend = frontend;
        }

        /// <summary>
        /// Write-only; this must be assigned before an update gets past preparation, because
        /// CheckForAndPerformUpdate deinitializes it without a check.
        /// </summary>
        public AppConfiguration.CoreLifetimeManager CoreLifetimeManager
        {
            set { _coreLifetimeManager = value; }
        }

        public bool CheckForAndPerformUpdate()
        {
            string updateFieName;
            string updateParameters;
            string updateSummary;

            // Short-circuiting means PrepareUpdate runs only after CheckForUpdates returned true,
            // and it receives the file name, parameters and summary from that check.
            if (_frontend != null
                && _frontend.CheckForUpdates(out updateFieName, out updateParameters, out updateSummary)
                && _frontend.PrepareUpdate(updateFieName, updateParameters, updateSummary))
            {
                // Shutdown is requested and the core is deinitialized before PerformUpdate, so the
                // update starts with the core already torn down.
                _frontend.RequestShutdown();
                _coreLifetimeManager.Deinitialize();
                _frontend.PerformUpdate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same check as above without preparing anything; the out values are discarded.
        /// </summary>
        public bool IsUpdateAvailable()
        {
            string updateFieName;
            string updateParameters;
            string updateSummary;

            if (_frontend != null
                && _frontend.CheckForUpdates(out updateFieName, out updateParameters, out updateSummary))
            {
                return true;
            }

            return false;
        }
    }
}
