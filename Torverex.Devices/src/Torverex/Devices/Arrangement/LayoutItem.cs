/*
 * Places a system device in a layout, using the device's ID as the element ID. Its size is the
 * device type's descriptor size multiplied by a per-axis scale. Only generic devices can be
 * resized, and resizing writes the scale back. Example: DeviceSizeX 20 with Width set to 50 gives
 * ScaleX 2.5, and Width then reads 50.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.Devices.Arrangement
{
    public sealed class LayoutItem : LayoutElement
    {
        private readonly bool _isGeneric;
        private readonly ISystemDevice _device;
        private readonly bool _canResize2D;
        private readonly bool _canResize3D;


        public LayoutItem(ISystemDevice device, Layout layout, double posX = 0.0, double posY = 0.0,  double posZ = 0.0, double rotZ = 0.0, double rotY = 0.0, double rotX = 0.0, double scaleX = 1.0, double scaleY = 1.0, double scaleZ = 1.0)
            : base(device.ID, layout, posX, posY, posZ, rotZ, rotY, rotX)
        {
            _device = device;
            // Generic-ness decides both resize flags once, at construction.
            _canResize3D = _canResize2D = _isGeneric = device.Type.LayoutDescriptor.IsGeneric;
            ScaleX = scaleX;
            ScaleY = scaleY;
            ScaleZ = scaleZ;
            // In 2D layouts PosZ is forced to 50, overriding the posZ argument.
            if (Layout.Dimensions == 2) PosZ = 50.0;
        }

        public ISystemDevice Device => _device;

        public override double Width
        {
            get => Device.Type.LayoutDescriptor.DeviceSizeX * ScaleX;
	        // For non-generic devices the assignment is ignored and the size stays descriptor
	        // times scale.
	        set { if (_isGeneric) ScaleX = value / Device.Type.LayoutDescriptor.DeviceSizeX; }
        }

        public override double Height
        {
			get => Device.Type.LayoutDescriptor.DeviceSizeY * ScaleY;
            set { if (_isGeneric) ScaleY = value / Device.Type.LayoutDescriptor.DeviceSizeY; }
        }

        public override double Depth
        {
            get
            {
                if (Layout.Dimensions == 3)
                {
                    return Device.Type.LayoutDescriptor.DeviceSizeZ * ScaleZ;
                }

                // A 2D layout always reports a depth of 1, whatever ScaleZ holds.
                return 1;
            }
            set { if (_isGeneric && Layout.Dimensions == 3) ScaleZ = value / Device.Type.LayoutDescriptor.DeviceSizeZ; }
        }

        public override bool CanResize2D => _canResize2D;

        public override bool CanResize3D => _canResize3D;
    }
}
