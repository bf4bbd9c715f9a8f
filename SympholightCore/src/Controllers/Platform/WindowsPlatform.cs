using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;

namespace SympholightCore.Controllers.Platform
{
    /// <summary>
    /// Platform features of a Windows PC: restart and power-off through shutdown.exe, product
    /// updates through the application update.
    /// </summary>
    public class WindowsPlatform : UnknownPlatform
    {
        private readonly IApplicationUpdate _applicationUpdate;
        private readonly ISynchronizationTarget _synchronizationTarget;
        private readonly IPathHelper _pathHelper;

        public WindowsPlatform(IApplicationUpdate applicationUpdate, ISynchronizationTarget synchronizationTarget, IPathHelper pathHelper)
        {
            _applicationUpdate = applicationUpdate ?? throw new ArgumentNullException(nameof(applicationUpdate));
            _synchronizationTarget = synchronizationTarget ?? throw new ArgumentNullException(nameof(synchronizationTarget));
            _pathHelper = pathHelper ?? throw new ArgumentNullException(nameof(pathHelper));
        }

        public override bool CanRestart => true;
        public override bool CanPowerOff => true;
        public override bool CanTriggerUpdate => true;

        public override void PowerOff()
        {
            RunCommand("shutdown", "/s /t 0");
        }

        public override void Restart()
        {
            RunCommand("shutdown", "/r /t 0");
        }

        public override bool CheckForUpdate()
        {
            return _applicationUpdate.IsUpdateAvailable();
        }

        /// <summary>
        /// The update runs on the core's synchronization target, as updates started by the
        /// frontend do.
        /// </summary>
        public override void TriggerUpdate()
        {
            _synchronizationTarget.ExecuteSynchronized(() => _applicationUpdate.CheckForAndPerformUpdate());
        }
    }
}
