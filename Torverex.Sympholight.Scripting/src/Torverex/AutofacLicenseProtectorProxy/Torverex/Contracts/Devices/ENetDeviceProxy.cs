/*
 * Wraps an IENetDevice so that each device operation first reads the controller's IsOnline flag
 * and throws DeviceOfflineException instead of forwarding to an offline device. Reads of
 * ControllerInfo pass straight through without that check.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;
using System;
namespace Torverex.AutofacLicenseProtectorProxy.Torverex.Contracts.Devices
{
    [LicenseProxy(LicenseOptions.None)]
    internal sealed class ENetDeviceProxy : IENetDevice, IDevice
    {
        private readonly IENetDevice enetDevice;
        internal ENetDeviceProxy(IENetDevice enetDevice) {
            // A null device is rejected at construction, so later members can use the field
            // without a null check.
            this.enetDevice = (enetDevice ?? throw new ArgumentNullException("_enetDevice"));
        }
        public IControllerInfo ControllerInfo {
            get {
                return this.enetDevice.ControllerInfo;
            }
        }
        public void UpdateFirmware(string pathToFirmware)
        {
            this.EnsureOnline();
            this.enetDevice.UpdateFirmware(pathToFirmware);
        }
        public void UploadFile(string pathToSourceFile, string targetFileName, ENetRunlevel requiredRunlevel, bool retryOnError)
        {
            this.EnsureOnline();
            this.enetDevice.UploadFile(pathToSourceFile, targetFileName, requiredRunlevel, retryOnError);
        }
        public void GoToBootloaderMode()
        {
            this.EnsureOnline();
            this.enetDevice.GoToBootloaderMode();
        }
        public void GoToApplicationMode()
        {
            this.EnsureOnline();
            this.enetDevice.GoToApplicationMode();
        }
        public void Restart()
        {
            this.EnsureOnline();
            this.enetDevice.Restart();
        }
        private void EnsureOnline()
        {
            // The online flag is read fresh on every operation rather than cached. A device that
            // goes offline after the proxy was created is therefore caught on its next call.
            if (!this.enetDevice.ControllerInfo.IsOnline)
            {
                // The null-conditional operators only shape the message text. A null DisplayName
                // leaves empty quotes in the message.
                throw new DeviceOfflineException("The device '" + this.enetDevice?.ControllerInfo?.DisplayName + "' is offline.");
            }
        }
    }
}
