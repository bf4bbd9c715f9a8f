/*
 * Read-only wrapper that gives scripts a controller's state by forwarding each property to the
 * wrapped controller info. Nothing is cached, so each read returns whatever the wrapped object
 * reports at that moment.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;
	using System.Net;
	using System.Net.NetworkInformation;

	using Torverex.Contracts.Devices;

	[global::License.Attributes.ScriptLicense(License.Contracts.Internal.LicenseOptions.ScriptReadValues)]
	internal sealed class ControllerInfo : IControllerInfo
	{
		/// <summary>
		/// Never null after construction, so no property getter needs a null check.
		/// </summary>
		private readonly IControllerInfo _controllerInfo;

		public bool IsOnline => this._controllerInfo.IsOnline;

		public bool IsAvailable => this._controllerInfo.IsAvailable;

		public bool IsInProject => this._controllerInfo.IsInProject;

		/// <summary>
		/// Nullable, so a null from the wrapped object reaches the caller as is.
		/// </summary>
		public bool? IsInBootLoader => this._controllerInfo.IsInBootLoader;

		public bool IsUpdateAvailable => this._controllerInfo.IsUpdateAvailable;
		public bool IsCriticalUpdateAvailable => this._controllerInfo.IsCriticalUpdateAvailable;

		public IPAddress IpAddress => this._controllerInfo.IpAddress;
		public IPAddress ConnectedTo => this._controllerInfo.ConnectedTo;

		public PhysicalAddress MacAddress => this._controllerInfo.MacAddress;
		public string LiveName => this._controllerInfo.LiveName;

		public string DisplayName => this._controllerInfo.DisplayName;

		public string Type => this._controllerInfo.Type;
		public string Manufacturer => this._controllerInfo.Manufacturer;
		public string FirmwareVersion => this._controllerInfo.FirmwareVersion;
		public Guid Id => this._controllerInfo.Id;
		public ISensorInfo[] Sensors => this._controllerInfo.Sensors;

		internal ControllerInfo(IControllerInfo controllerInfo)
		{
			// Rejects a null argument at once, so a missing controller fails here and not on a
			// later property read.
			this._controllerInfo = controllerInfo ?? throw new ArgumentNullException(nameof(controllerInfo));
		}
	}
}
