/*
 * Builds the capture-device system device type of the video input module once, during
 * construction, and records it as the only type this class reports as supported. The constructor
 * checks all four dependencies for null before Create runs, so Create can use the factory, the
 * system model and the capture bus interface without further checks. Create makes the type through
 * the factory, attaches a bus interface of the capture bus's Type, registers the type with the
 * system model as a controller device type and then adds it to the supported list. The network
 * stream bus interface is only held and exposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;

namespace Torverex.VideoInput.DeviceManagement
{
    internal sealed class VideoInputTypes : IVideoSourceInterfaceTypes
    {
        #region Fields

        private readonly ISystemModel _systemModel;
        private readonly ISystemDeviceTypeFactory _systemDeviceTypeFactory;
        private readonly VideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;
        private readonly VideoSourceNetworkStreamBusInterface _videoSourceNetworkStreamBusInterface;

        /// <summary>
        /// Filled only by Create, so after construction it holds exactly one entry, the capture
        /// device type.
        /// </summary>
        private readonly IList<ISystemDeviceType> _supportedVideoInterfaceDeviceTypes =
                new List<ISystemDeviceType>();

        private ISystemDeviceType _captureDeviceInterfaceType;

        #endregion

        public VideoInputTypes(
            ISystemModel systemModel,
            ISystemDeviceTypeFactory systemDeviceTypeFactory,
            VideoSourceCaptureDeviceBusInterface captureDeviceBusInterface,
            VideoSourceNetworkStreamBusInterface videoSourceNetworkStreamBusInterface
        )
        {
            _systemModel = systemModel ?? throw new ArgumentNullException(nameof(systemModel));
            _systemDeviceTypeFactory = systemDeviceTypeFactory
                                       ?? throw new ArgumentNullException(nameof(systemDeviceTypeFactory));
            _videoSourceNetworkStreamBusInterface =
                    videoSourceNetworkStreamBusInterface
                    ?? throw new ArgumentNullException(nameof(videoSourceNetworkStreamBusInterface));
            _captureDeviceBusInterface = captureDeviceBusInterface
                                         ?? throw new ArgumentNullException(nameof(captureDeviceBusInterface));
            
            // Runs last, so every field is already assigned; an exception from the factory or from
            // registration propagates out of the constructor and no instance is produced.
            Create();
        }

        #region Properties

        public ISystemDeviceType CaptureDeviceInterfaceType
        {
            get => _captureDeviceInterfaceType;

            private set => _captureDeviceInterfaceType = value;
        }

        public IVideoSourceCaptureDeviceBusInterface CaptureDeviceBusInterface
            => _captureDeviceBusInterface;

        public IVideoSourceNetworkStreamBusInterface NetworkStreamBusInterface =>
                _videoSourceNetworkStreamBusInterface;

        #endregion

        #region IVideoSourceInterfaceTypes Implementation

        public bool IsSupportedType(ISystemDeviceType type)
        {
            // Uses the list's Contains, so the match rests on the device type's equality; any
            // other type, including null, yields false.
            return _supportedVideoInterfaceDeviceTypes.Contains(type);
        }

        #endregion

        #region Methods

        private void Create()
        {
            CaptureDeviceInterfaceType = _systemDeviceTypeFactory.Create(
                VideoInputModuleConfiguration.CaptureDeviceTypeName,
                null,
                VideoInputModuleMessages.CaptureDeviceTypeDisplayName,
                VideoInputModuleMessages.CaptureDeviceTypeDescription,
                VideoInputModuleMessages.CaptureDeviceTypeDisplayName,
                false,
                null,
                null
            );

            // The bus interface is attached before the type is registered with the system model,
            // so the type is complete by the time the system model learns of it.
            CaptureDeviceInterfaceType.CreateBusInterface(
                _captureDeviceBusInterface.Type,
                VideoInputModuleMessages.VideoSourceCaptureDevice,
                null,
                null,
                null
            );

            _systemModel.RegisterControllerDeviceType(CaptureDeviceInterfaceType);
            _supportedVideoInterfaceDeviceTypes.Add(CaptureDeviceInterfaceType);
        }

        #endregion
    }
}
