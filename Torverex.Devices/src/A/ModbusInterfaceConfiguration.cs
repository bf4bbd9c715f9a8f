/*
 * Holds a single name property for a Modbus device configuration and mirrors the owning system
 * device's name into it. The constructor registers the property, seeds it with the given name and
 * subscribes to the owner model's AttributeChanged event; Dispose unsubscribes once, after which
 * name changes are no longer copied.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
namespace A {
    using Torverex.Base.Devices;
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.Configuration;
    using System;

    internal sealed class ModbusInterfaceConfiguration : DeviceConfiguration, IDisposable
    {
        private readonly ISystemDevice _owner;
        private bool _disposed;

        public ModbusInterfaceConfiguration(string name, ISystemDevice owner, StringPropertyDescriptor nameDescriptor) 
            : base(nameDescriptor)
        {
            base.RegisterProperty(this.NameProperty);
            this._owner = owner;
            this.SetPropertyValueInternal(this.NameProperty, name);
            this._owner.Model.AttributeChanged += this.OnAttributeChanged;
        }

        public void Dispose()
        {
            if (this._disposed)
            {
                return;
            }

            this._owner.Model.AttributeChanged -= this.OnAttributeChanged;
            this._disposed = true;
        }

        /// <summary>
        /// Saving does nothing for this configuration; its only value follows the owner device's
        /// name.
        /// </summary>
        public override void StartSaveConfiguration()
        {
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Only the owner's own name attribute is copied; changes to other attributes, or to
            // the name of any other device on the model, are ignored.
            if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && e.Attribute.Owner == this._owner)
            {
                this.SetPropertyValueInternal(this.NameProperty, ((Torverex.Devices.Configuration.Attributes.StringAttribute)e.Attribute).Value);
            }
        }
    }
}
