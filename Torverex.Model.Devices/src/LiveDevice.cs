/*
 * Base for devices found at runtime, each linked to at most one ConfiguredDevice through
 * SetConfiguredDevice, which the configured-device side calls. Subclasses get hooks when the link
 * is made or dropped and when the linked configuration's properties or lists change or it reloads.
 * They must also report device information and connection state.
 */
using System.Collections.Generic;
using Torverex.DistributedData;

namespace Torverex.Model.Devices
{
    public abstract class LiveDevice : DistributedObject
    {
        protected LiveDevice(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
        }


        public ConfiguredDevice ConfiguredDevice { get; private set; }


        internal void SetConfiguredDevice(ConfiguredDevice configuredDevice)
        {
            // Relinking to the same device fires no hooks; moving from A to B fires
            // OnRemovedFromProject, then OnAddedToProject(B).
            if (configuredDevice == ConfiguredDevice)
                return;

            //Clean up outdated references
            if (ConfiguredDevice != null)
                OnRemovedFromProject();

            //Set new reference
            ConfiguredDevice = configuredDevice;

            //Notify sub classes about new reference
            if (configuredDevice != null)
                OnAddedToProject(configuredDevice);
        }


        public abstract void GetDeviceInformation(out string name, out string manufacturer, out string address);


        public abstract bool CheckIfConnected();


        protected virtual void OnAddedToProject(ConfiguredDevice configuredDevice)
        {
        }


        protected virtual void OnRemovedFromProject()
        {
        }


        protected internal virtual void OnConfigurationUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
        {
        }


        protected internal virtual void OnConfigurationListUpdate<TValueType>(IDistributedObjectListProperty<TValueType> property, IReadOnlyCollection<TValueType> oldList, IReadOnlyCollection<TValueType> newList)
        {
        }


        protected internal virtual void OnConfigurationReload()
        {
        }


        /// <summary>
        /// Sealed to refuse every type change; a type mismatch is resolved by retyping the
        /// configured device instead.
        /// </summary>
        public sealed override bool RequestTypeChange(string newType)
        {
            return false;
        }
    }
}
