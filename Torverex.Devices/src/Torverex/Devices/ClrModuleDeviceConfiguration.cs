/*
 * Mirrors a ClrModuleDevice's name into this configuration's name property. The constructor
 * registers the property, seeds it with the device's current name and subscribes to the device's
 * name-change event. From then on each rename updates the property, until Detach removes the
 * subscription. Only the name property is reported writable, and starting a save does nothing.
 */
namespace Torverex.Devices
{
	using Torverex.Base.Devices;
	using Torverex.Contracts.Internal.Devices;
	using Torverex.Contracts.Internal.EventArgs;

	internal sealed class ClrModuleDeviceConfiguration : DeviceConfiguration
	{
		#region Fields

		private readonly ClrModuleDevice _device;
		private bool _disposed;

		#endregion

		#region Constructor

		public ClrModuleDeviceConfiguration(ClrModuleDevice device, StringPropertyDescriptor typeNameProperty)
			: base(typeNameProperty)
		{
			RegisterProperty<string>(NameProperty);
			_device = device;

			// The value is seeded before subscribing, so the property holds the current name even
			// if the device is never renamed.
			SetPropertyValueInternal<string>(NameProperty, _device.Name);

			_device.DeviceNameChanged += OnDeviceNameChanged;
		}

		#endregion

		#region Public member functions

		/// <summary>
		/// Safe to call more than once, because the _disposed flag makes later calls return at
		/// once. Until it is called, the device's event keeps a reference to this object.
		/// </summary>
		public void Detach()
		{
			if (_disposed) return;

			_device.DeviceNameChanged -= OnDeviceNameChanged;

			_disposed = true;
		}

		public override bool CanWrite(PropertyDescriptorBase descriptor)
		{
			if (ReferenceEquals(descriptor, NameProperty))
				return true;

			return false;
		}

		public override void StartSaveConfiguration()
		{
		}

		#endregion

		#region Private member functions

		private void OnDeviceNameChanged(object sender, ValueChangedEventArgs<string> e)
		{
			SetPropertyValueInternal<string>(NameProperty, e.NewValue);
		}

		#endregion
	}
}
