/*
 * Base class for video-source functional interfaces. It binds a system device to its live
 * counterpart and to the remote video device taken from that live interface, and construction
 * fails when there is none. Enabled is forwarded to the remote device and logs any exception. A
 * real state change is followed by the subclass hook OnEnabledChanged. Subclasses also receive
 * bus-interface attribute changes through UpdateFromBusInterface.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.VideoInput.Contracts.DeviceManagement;
using log4net;

namespace Torverex.VideoInput.DeviceManagement.Types
{
	public abstract class VideoSourceInterface : IVideoSourceInterface, IFunctionalInterface
	{
		protected readonly ILog _logger;
		protected readonly IRemoteVideoSourceDevice _remoteDevice;
		private readonly ISystemDevice _device;
		private readonly ILiveDevice _liveDevice;
		protected VideoSourceInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
		{
			_device = systemDevice;
			_liveDevice = liveInterface;
			// The logger is named after the class in the default repository; no repository is named
			// after the namespace.
			_logger = LogManager.GetLogger(GetType().Namespace + "." + GetType().Name);
			// The as-cast and null-conditional mean that a live interface of the wrong kind and
			// one with no remote device both end in the same ArgumentNullException.
			_remoteDevice = (liveInterface as ILiveVideoSourceInterface)?.RemoteVideoSourceDevice;
			if (_remoteDevice == null)
				throw new ArgumentNullException("remoteDevice");
		}

		#region IVideoSourceInterface members
		public ISystemDevice Device { get { return _device; } }
		public ILiveDevice LiveInterface { get { return _liveDevice; } }
		public bool Enabled
		{
			get
			{
				try
				{
					return _remoteDevice.Enabled;
				}
				catch (Exception e)
				{
					_logger.Error(e.Message, e);
					// A failing remote device reads as disabled.
					return false;
				}
			}
			set
			{
				try
				{
					// Writes that match the current state are skipped, so OnEnabledChanged runs
					// only on a real change. It runs only after the remote write succeeded. An
					// exception from either step is logged.
					if (_remoteDevice.Enabled != value)
					{
						_remoteDevice.Enabled = value;
						OnEnabledChanged(value);
					}
				}
				catch (Exception e)
				{
					_logger.Error(e.Message, e);
				}
			}
		}
		#endregion

		/// <summary>
		/// Runs after the remote device's enabled state has changed to newEnabledState.
		/// </summary>
		protected abstract void OnEnabledChanged(bool newEnabledState);
		/// <summary>
		/// Applies a changed bus-interface attribute to the device; each subclass picks which
		/// descriptors it handles.
		/// </summary>
		public abstract void UpdateFromBusInterface(IAttributeAccessorBase attribute);
	}
}
