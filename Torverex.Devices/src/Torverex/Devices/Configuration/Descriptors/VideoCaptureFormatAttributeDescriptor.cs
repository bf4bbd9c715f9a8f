/*
 * Describes an attribute whose value is an IVideoCaptureFormat from the video input contracts,
 * serialized by VideoCaptureFormatSerializer.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class VideoCaptureFormatAttributeDescriptor : AttributeDescriptor<IVideoCaptureFormat>, IVideoCaptureFormatAttributeDescriptor
    {
        /// <summary>
        /// The name parameter goes to the base identifier parameter, so it is the identifier that
        /// AttributedElement.FindAttribute matches on.
        /// </summary>
        public VideoCaptureFormatAttributeDescriptor(string name, string description, IVideoCaptureFormat defaultValue)
            : base(name, description, defaultValue, VideoCaptureFormatSerializer.Instance)
        {
        }

        #region IVideoCaptureFormatAttributeDescriptor Members

        /// <summary>
        /// Called once per element while it builds its attribute list, and returns a new
        /// VideoCaptureFormatAttribute.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new VideoCaptureFormatAttribute(owner, this);
        }

        #endregion
    }
}
