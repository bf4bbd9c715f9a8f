/*
 * Lists the video sources configured in the current show. It walks every device of the system
 * model, keeps those whose type the interface-type registry accepts, converts each one through the
 * descriptor provider and returns the descriptors it could build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.Contracts.SourcesManagement;

namespace Torverex.VideoInput.Providers
{
	internal class VideoSourcesInShowProvider : IVideoSourcesInShowProvider
    {
        private readonly ISystemModel _systemModel;
        private readonly IVideoSourceInterfaceTypes _videoSourceInterfaceTypes;
        private readonly IVideoSourceDescriptorProvider _descriptorProvider;

        public VideoSourcesInShowProvider(ISystemModel systemModel, IVideoSourceInterfaceTypes videoSourceInterfaceTypes, IVideoSourceDescriptorProvider descriptorProvider)
        {
            if (systemModel == null) throw new ArgumentNullException(nameof(systemModel));
            if (videoSourceInterfaceTypes == null) throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));
            if (descriptorProvider == null) throw new ArgumentNullException(nameof(descriptorProvider));

            _systemModel = systemModel;
            _videoSourceInterfaceTypes = videoSourceInterfaceTypes;
            _descriptorProvider = descriptorProvider;
        }

        public ICollection<IVideoSourceDescriptor> GetVideoSourcesInShow()
        {
            var sourceDescriptors = new List<IVideoSourceDescriptor>();

            // Filtering by type first means the descriptor provider only sees devices whose type
            // IsSupportedType accepts.
            foreach (var systemDevice in _systemModel.Devices.Where(device => _videoSourceInterfaceTypes.IsSupportedType(device.Type)))
			{
                var descriptor = _descriptorProvider.CreateFromSystemDevice(systemDevice);
                // The descriptor provider returns null for devices it cannot describe; those are
                // skipped, so the result can hold fewer entries than matching devices and may be
                // empty.
                if (descriptor != null)
				{
					sourceDescriptors.Add(descriptor);
				}
			}

            return sourceDescriptors;
        }
    }
}
