/*
 * Gives a live MODBUS device a configuration with one registered name property. The name is first
 * set to a fixed value, then kept equal to the bound system device's name attribute through the
 * model's AttributeChanged event. Dispose removes that subscription; StartSaveConfiguration does
 * nothing.
 */
namespace Torverex.Devices.Interfaces.Modbus
{
  using System;

  using Torverex.Base.Devices;
  using Torverex.Contracts.Internal.Devices;
  using Torverex.Devices.Contracts.Internal.Configuration;
  using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;

  internal class ModbusDeviceConfiguration : DeviceConfiguration, IDisposable
  {
    private readonly ISystemDevice _device;
    private bool _disposed;

    public ModbusDeviceConfiguration(string name, ISystemDevice device, StringPropertyDescriptor nameProperty) : base(nameProperty)
    {
      this.RegisterProperty(this.NameProperty);

      this._device = device;

      this.SetPropertyValueInternal(this.NameProperty, name);
      // The subscription is on the model, so it receives changes for every device and filters them
      // in the handler. Dispose must run to detach it.
      this._device.Model.AttributeChanged += this.HandleSystemDeviceAttributeChanged;
    }
    
    public void Dispose()
    {
      // A repeated Dispose returns early, so the handler is detached only once.
      if (this._disposed)
      {
        return;
      }

      this._device.Model.AttributeChanged -= this.HandleSystemDeviceAttributeChanged;

      this._disposed = true;
    }

    /// <summary>
    /// Empty: this configuration has nothing to save.
    /// </summary>
    public override void StartSaveConfiguration()
    {
      
    }


    private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
    {
      // Only the name attribute of this configuration's own device updates the property. The cast
      // assumes that attribute is a StringAttribute.
      if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && 
          e.Attribute.Owner == this._device)
      {
        this.SetPropertyValueInternal(this.NameProperty, ((Torverex.Devices.Configuration.Attributes.StringAttribute)e.Attribute).Value);
      }
    }
  }
}
