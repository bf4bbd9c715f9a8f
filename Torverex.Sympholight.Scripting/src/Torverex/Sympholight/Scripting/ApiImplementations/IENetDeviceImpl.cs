/*
 * Wraps an e.Net device so that every operation except reading ControllerInfo first checks that
 * the device is online and throws DeviceOfflineException if it is not. After the check, each
 * operation is passed unchanged to the wrapped device.
 */
namespace Torverex.Sympholight.Scripting.ApiImplementations
{
    using System;

    using Contracts.Devices;
    using Contracts.Exceptions;
    using License.Contracts.Internal;
    using Licensing;

    /// <summary>
    /// A device (e.Net) for Sympholight scripting.
    /// </summary>
    [License(default(LicenseOptions))]
    internal sealed class IENetDeviceImpl : IENetDevice
    {
        private readonly IENetDevice symphonyDevice;

        internal IENetDeviceImpl(IENetDevice symphonyDevice)
        {
            // Rejecting null here lets every later member use symphonyDevice without its own null
            // check.
            this.symphonyDevice = symphonyDevice ?? throw new ArgumentNullException(nameof(symphonyDevice));
        }

        /// <inheritdoc />
        public IControllerInfo ControllerInfo => this.symphonyDevice.ControllerInfo;

        /// <inheritdoc />
        public void UpdateFirmware(string pathToFirmware)
        {
            // Each operation repeats the online check right before delegating, so a device that
            // went offline since the wrapper was created fails here.
            this.CheckDeviceOnline();

            this.symphonyDevice.UpdateFirmware(pathToFirmware);
        }

        /// <inheritdoc />
        public void UploadFile(
            string pathToSourceFile,
            string targetFileName,
            ENetRunlevel requiredRunlevel,
            bool retryOnError)
        {
            this.CheckDeviceOnline();

            this.symphonyDevice.UploadFile(pathToSourceFile, targetFileName, requiredRunlevel, retryOnError);
        }

        /// <inheritdoc />
        public void GoToBootloaderMode()
        {
            this.CheckDeviceOnline();

            this.symphonyDevice.GoToBootloaderMode();
        }

        /// <inheritdoc />
        public void GoToApplicationMode()
        {
            this.CheckDeviceOnline();

            this.symphonyDevice.GoToApplicationMode();
        }

        /// <inheritdoc />
        public void Restart()
        {
            this.CheckDeviceOnline();

            this.symphonyDevice.Restart();
        }

        private void CheckDeviceOnline()
        {
            // IsOnline is read from the wrapped device's ControllerInfo on every call, so nothing
            // is cached.
            if (!this.symphonyDevice.ControllerInfo.IsOnline)
            {
                throw new DeviceOfflineException($"Device {this.symphonyDevice?.ControllerInfo?.DisplayName} offline.");
            }
        }
    }
}
