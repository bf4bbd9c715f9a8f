/*
 * Wraps a device handed out by the devices provider for use by scripts. Every operation first
 * checks that the wrapped device's controller info reports it online, throws
 * DeviceOfflineException if not, and then delegates unchanged. ControllerInfo is read live from
 * the wrapped device, never cached.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using System;
using License;
using License.Attributes;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.NoLicense)]
    sealed internal class ENetDevice : IENetDevice
    {
        private readonly IENetDevice _eNetDevice;

        public IControllerInfo ControllerInfo => _eNetDevice.ControllerInfo;
        
        internal ENetDevice(IENetDevice eNetDevice)
        {
            // Rejecting null here lets every later member dereference _eNetDevice without a check.
            _eNetDevice = eNetDevice ?? throw new ArgumentNullException(nameof(eNetDevice));
        }

        public void UpdateFirmware(string pathToFirmware)
        {
            EnsureDeviceIsOnline();

            _eNetDevice.UpdateFirmware(pathToFirmware);
        }

        public void UploadFile(string pathToSourceFile, string targetFileName, ENetRunlevel requiredRunlevel, bool retryOnError)
        {
            EnsureDeviceIsOnline();

            _eNetDevice.UploadFile(pathToSourceFile, targetFileName, requiredRunlevel, retryOnError);
        }

        public void GoToBootloaderMode()
        {
            EnsureDeviceIsOnline();

            _eNetDevice.GoToBootloaderMode();
        }

        public void GoToApplicationMode()
        {
            EnsureDeviceIsOnline();

            _eNetDevice.GoToApplicationMode();
        }

        public void Restart()
        {
            EnsureDeviceIsOnline();

            _eNetDevice.Restart();
        }

        /// <summary>
        /// ControllerInfo is read fresh on each call, so a device that was offline when it was
        /// looked up can be used once it reports online again.
        /// </summary>
        private void EnsureDeviceIsOnline()
        {
            if (!_eNetDevice.ControllerInfo.IsOnline)
                throw new DeviceOfflineException($"The device with the display name '{_eNetDevice?.ControllerInfo?.DisplayName}' is offline.");
        }
    }
}
