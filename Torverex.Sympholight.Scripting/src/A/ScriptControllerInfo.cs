/*
 * Wraps an IControllerInfo for scripts, and every property forwards to the wrapped object. Values
 * are read from it on each access, not captured at construction. The wrapper adds no license
 * checks of its own. Those are done by ScriptControllerInfos before it creates a wrapper.
 */
namespace A {
    using Autofac;
    using License.Attributes;
    using License.Contracts;
    using Torverex.Contracts;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Devices;
    using Torverex.Contracts.Exceptions;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.UserAccess;
    using Torverex.Contracts.Providers;
    using Torverex.Contracts.Rdm;
    using Torverex.Contracts.UserAccess;
    using System;
    using System.Net;
    using System.Net.NetworkInformation;
    
    [ScriptLicense(License.LicenseOptions.BuildIn)]
    internal sealed class ScriptControllerInfo : IControllerInfo {
        
        private readonly IControllerInfo controllerInfo;

        internal ScriptControllerInfo(IControllerInfo controllerInfo) {
            // The wrapped object must be non-null, because every property dereferences it without
            // a check.
            if (object.ReferenceEquals(controllerInfo, null)) {
                throw new ArgumentNullException(EME.H(505));
            }
            this.controllerInfo = controllerInfo;
        }
        
        public bool IsOnline => this.controllerInfo.IsOnline;

        public bool IsAvailable => this.controllerInfo.IsAvailable;

        public bool IsInProject => this.controllerInfo.IsInProject;

        /// <summary>
        /// Nullable, passed through unchanged, so scripts can see null from the underlying
        /// controller info.
        /// </summary>
        public bool? IsInBootLoader => this.controllerInfo.IsInBootLoader;

        public bool IsUpdateAvailable => this.controllerInfo.IsUpdateAvailable;

        public bool IsCriticalUpdateAvailable => this.controllerInfo.IsCriticalUpdateAvailable;

        public IPAddress IpAddress => this.controllerInfo.IpAddress;

        public IPAddress ConnectedTo => this.controllerInfo.ConnectedTo;

        public PhysicalAddress MacAddress => this.controllerInfo.MacAddress;

        public string LiveName => this.controllerInfo.LiveName;

        public string DisplayName => this.controllerInfo.DisplayName;

        public string Type => this.controllerInfo.Type;

        public string Manufacturer => this.controllerInfo.Manufacturer;

        public string FirmwareVersion => this.controllerInfo.FirmwareVersion;

        public Guid Id => this.controllerInfo.Id;

        /// <summary>
        /// The array is returned as the wrapped object gives it, without wrapping each sensor.
        /// </summary>
        public ISensorInfo[] Sensors => this.controllerInfo.Sensors;
    }
}
