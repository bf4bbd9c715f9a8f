/*
 * Read-only view over an IControllerInfo that forwards every property to the wrapped instance on
 * each read. The ReadOnly(true) marks only describe the properties as not writable to
 * component-model and metadata consumers.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Contracts.Devices;

namespace SympholightWebApi.Entities
{
    public class ControllerInfo : IControllerInfo
    {
        private readonly IControllerInfo _controllerInfo;

        public ControllerInfo(IControllerInfo controllerInfo)
        {
            // A null argument is rejected here, so no later property read can fail on a missing
            // wrapped instance.
            _controllerInfo = controllerInfo ?? throw new ArgumentNullException(nameof(controllerInfo));
        }

        [ReadOnly(true)]
        public bool IsInProject => _controllerInfo.IsInProject;

        [ReadOnly(true)]
        public bool IsOnline => _controllerInfo.IsOnline;

        [ReadOnly(true)]
        public bool IsAvailable => _controllerInfo.IsAvailable;

        /// <summary>
        /// Nullable: a null from the wrapped object is passed through unchanged.
        /// </summary>
        [ReadOnly(true)]
        public bool? IsInBootLoader => _controllerInfo.IsInBootLoader;

        [ReadOnly(true)]
        public bool IsUpdateAvailable => _controllerInfo.IsUpdateAvailable;

        [ReadOnly(true)]
        public bool IsCriticalUpdateAvailable => _controllerInfo.IsCriticalUpdateAvailable;

        [ReadOnly(true)]
        public IPAddress IpAddress => _controllerInfo.IpAddress;

        [ReadOnly(true)]
        public IPAddress ConnectedTo => _controllerInfo.ConnectedTo;

        [ReadOnly(true)]
        public PhysicalAddress MacAddress => _controllerInfo.MacAddress;

        [ReadOnly(true)]
        public string LiveName => _controllerInfo.LiveName;

        [ReadOnly(true)]
        public string DisplayName => _controllerInfo.DisplayName;

        [ReadOnly(true)]
        public string Type => _controllerInfo.Type;

        [ReadOnly(true)]
        public string Manufacturer => _controllerInfo.Manufacturer;

        [ReadOnly(true)]
        public string FirmwareVersion => _controllerInfo.FirmwareVersion;

        [ReadOnly(true)]
        public Guid Id => _controllerInfo.Id;

        /// <summary>
        /// The array is returned exactly as the wrapped object returns it; no copy is made here.
        /// </summary>
        [ReadOnly(true)]
        public ISensorInfo[] Sensors => _controllerInfo.Sensors;
    }
}
