/*
 * Defines the system device types that count as video sources and gives access to the bus
 * interfaces used to identify them. Construction registers the capture-device type at once, so
 * CaptureDeviceInterfaceType is set and IsSupportedType can answer for it as soon as the object
 * exists. Other parts use this object to decide which configured devices are video sources and
 * which interface and attribute keys to read.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.DeviceManagement;

namespace Torverex.VideoInput
{
	internal class VideoSourceInterfaceTypes : IVideoSourceInterfaceTypes
	{
		#region Fields                                                                                                  

		private readonly ISystemModel _systemModel;

		private readonly ISystemDeviceTypeFactory _systemDeviceTypeFactory;

        private readonly VideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;

		private readonly VideoSourceNetworkStreamBusInterface _networkStreamBusInterface;

		/// <summary>
		/// Filled only by RegisterInterfaceTypes, which adds a single entry; the network-stream bus
		/// interface is exposed but no device type for it is added here.
		/// </summary>
		private readonly IList<ISystemDeviceType> _supportedTypes = new List<ISystemDeviceType>();

		#endregion Fields                                                                                               

		#region Constructors                                                                                            

		public VideoSourceInterfaceTypes(ISystemModel systemModel, ISystemDeviceTypeFactory systemDeviceTypeFactory,
			VideoSourceCaptureDeviceBusInterface captureDeviceBusInterface,
			VideoSourceNetworkStreamBusInterface networkStreamBusInterface)
		{
			if (systemModel == null) throw new ArgumentNullException(nameof(systemModel));
			if (systemDeviceTypeFactory == null) throw new ArgumentNullException(nameof(systemDeviceTypeFactory));
			if (networkStreamBusInterface == null) throw new ArgumentNullException(nameof(networkStreamBusInterface));
            if (captureDeviceBusInterface == null) throw new ArgumentNullException(nameof(captureDeviceBusInterface));

            _systemModel = systemModel;
			_systemDeviceTypeFactory = systemDeviceTypeFactory;
            _captureDeviceBusInterface = captureDeviceBusInterface;
			_networkStreamBusInterface = networkStreamBusInterface;

			RegisterInterfaceTypes();
		}

		#endregion Constructors                                                                                         

		#region Properties                                                                                              

		/// <summary>
		/// Assigned once, during construction, by RegisterInterfaceTypes.
		/// </summary>
		public ISystemDeviceType CaptureDeviceInterfaceType { get; private set; }

        public IVideoSourceCaptureDeviceBusInterface CaptureDeviceBusInterface => _captureDeviceBusInterface;

		public IVideoSourceNetworkStreamBusInterface NetworkStreamBusInterface => _networkStreamBusInterface;

		#endregion Properties                                                                                           

		#region Methods                                                                                                 

		/// <summary>
		/// Uses List.Contains, so matching relies on the equality of the device type objects; an
		/// unregistered or null type returns false.
		/// </summary>
		public bool IsSupportedType(ISystemDeviceType type)
		{
			return _supportedTypes.Contains(type);
		}

        /// <summary>
        /// The steps run in order: the type is created through the factory, given a bus interface
        /// of the capture-device bus type named VideoSource, registered with the system model as a
        /// controller device type and finally recorded as supported. Because it runs from the
        /// constructor, this happens once per instance.
        /// </summary>
        private void RegisterInterfaceTypes()
        {
			CaptureDeviceInterfaceType = _systemDeviceTypeFactory.Create("Generic", null, "VideoCaptureDevice", "Video Capture Device", "VideoCaptureDevice", false, null, null);

			CaptureDeviceInterfaceType.CreateBusInterface(_captureDeviceBusInterface.Type, "VideoSource");

            _systemModel.RegisterControllerDeviceType(CaptureDeviceInterfaceType);

            _supportedTypes.Add(CaptureDeviceInterfaceType);
        }

		#endregion Methods                                                                                              
	}
}
