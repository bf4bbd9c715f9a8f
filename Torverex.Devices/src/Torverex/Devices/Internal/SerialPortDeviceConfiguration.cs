/*
 * Mirrors a system device's name into this configuration's name property. The constructor
 * registers the property, seeds it with the current name and listens to the device model's
 * AttributeChanged. Dispose unsubscribes only once. Every property is writable except read-only
 * ones, and StartSaveConfiguration does nothing.
 */
using System;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Internal;

internal sealed class SerialPortDeviceConfiguration : DeviceConfiguration, IDisposable
{
	private readonly ISystemDevice device;

	private bool disposed;

	public SerialPortDeviceConfiguration(ISystemDevice device, StringPropertyDescriptor nameAttributeDescriptor)
		: base(nameAttributeDescriptor)
	{
		// Registered before SetPropertyValueInternal, which writes to this property.
		RegisterProperty(base.NameProperty);
		this.device = device;
		SetPropertyValueInternal(base.NameProperty, this.device.Name);
		this.device.Model.AttributeChanged += OnAttributeChanged;
	}

	public void Dispose()
	{
		if (!disposed)
		{
			device.Model.AttributeChanged -= OnAttributeChanged;
			disposed = true;
		}
	}

	public override bool CanWrite(PropertyDescriptorBase descriptor)
	{
		return descriptor.PropertyAccess != PropertyAccess.Read;
	}

	public override void StartSaveConfiguration()
	{
	}

	private void OnAttributeChanged(object sender, AttributeEventArgs e)
	{
		// Both the descriptor and the owner must match, so name changes of other devices in the
		// same model are ignored.
		if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && e.Attribute.Owner == device)
		{
			SetPropertyValueInternal(base.NameProperty, ((AttributeAccessor<string>)e.Attribute).Value);
		}
	}
}
