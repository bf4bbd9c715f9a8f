/*
 * Read-only wrapper that hands scripts an IControllerInfo backed by another one. Every property
 * returns the wrapped instance's value at the moment of each read, so state such as IsOnline is
 * not snapshotted. Unlike the other scripting classes here, none of its getters runs a license
 * check.
 */
using Torverex.Contracts.Devices;
using Torverex.License.Contracts.Internal;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Sympholight.Scripting;
[LicenseRequirement(LicenseOptions.None)]
sealed class ControllerInfo : IControllerInfo
{
	private readonly IControllerInfo _controllerInfo;
	internal ControllerInfo(IControllerInfo incomingControllerInfo)
	{
		// A null source fails at once with ArgumentNullException, so no property getter needs its
		// own null check on the wrapped instance.
		this._controllerInfo = incomingControllerInfo ?? throw new ArgumentNullException("incomingControllerInfo");
	}
	public bool IsOnline
	{
		get
		{
			return this._controllerInfo.IsOnline;
		}
	}
	public bool IsAvailable
	{
		get
		{
			return this._controllerInfo.IsAvailable;
		}
	}
	public bool IsInProject
	{
		get
		{
			return this._controllerInfo.IsInProject;
		}
	}
	/// <summary>
	/// Null passes through unchanged, so scripts must treat it as a third state distinct from true
	/// and false.
	/// </summary>
	public bool? IsInBootLoader
	{
		get
		{
			return this._controllerInfo.IsInBootLoader;
		}
	}
	public bool IsUpdateAvailable
	{
		get
		{
			return this._controllerInfo.IsUpdateAvailable;
		}
	}
	public bool IsCriticalUpdateAvailable
	{
		get
		{
			return this._controllerInfo.IsCriticalUpdateAvailable;
		}
	}
	public IPAddress IpAddress
	{
		get
		{
			return this._controllerInfo.IpAddress;
		}
	}
	public IPAddress ConnectedTo
	{
		get
		{
			return this._controllerInfo.ConnectedTo;
		}
	}
	public PhysicalAddress MacAddress
	{
		get
		{
			return this._controllerInfo.MacAddress;
		}
	}
	public string LiveName
	{
		get
		{
			return this._controllerInfo.LiveName;
		}
	}
	public string DisplayName
	{
		get
		{
			return this._controllerInfo.DisplayName;
		}
	}
	public string Type
	{
		get
		{
			return this._controllerInfo.Type;
		}
	}
	public string Manufacturer
	{
		get
		{
			return this._controllerInfo.Manufacturer;
		}
	}
	public string FirmwareVersion
	{
		get
		{
			return this._controllerInfo.FirmwareVersion;
		}
	}
	public Guid Id
	{
		get
		{
			return this._controllerInfo.Id;
		}
	}
	/// <summary>
	/// Hands back the wrapped instance's array as is; the sensors themselves are not wrapped.
	/// </summary>
	public ISensorInfo[] Sensors
	{
		get
		{
			return this._controllerInfo.Sensors;
		}
	}
}
