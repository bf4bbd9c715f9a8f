/*
 * Mirrors the system model's device list for the workflow and turns model changes into events.
 * _devices holds the devices already reported. Created and deleted callbacks update it directly,
 * and a project load compares it against the model to report devices added or removed during a
 * silent update. Clear empties the set and raises a Clear event. An attribute change raises
 * DeviceNameChanged for the device name and AttributeChanged for everything else. ShowFileLoaded
 * relays the show file manager's ShowLoaded event.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class WorkflowShowTopologyObserver : ShowTopologyObserver
    {
        public WorkflowShowTopologyObserver(ISystemModel model, IShowFileManager showFileManager)
            : base(model)
        {
            // The subscription is made in the constructor, so ShowFileLoaded can fire for any show
            // loaded after construction.
            showFileManager.ShowLoaded += HandleOnShowFileLoaded;
        }

        public event EventHandler<ListChangedEventArgs<ISystemDevice>> DevicesChanged;
        public event EventHandler<DeviceNameChangedEventArgs> DeviceNameChanged;

        public event EventHandler<DeviceAttributeChangedEventArgs> AttributeChanged;

        public event EventHandler ShowFileLoaded;

        /// <summary>
        /// The set of devices already announced to subscribers; it is the baseline for the
        /// comparison in LoadFromModel.
        /// </summary>
        private readonly HashSet<ISystemDevice> _devices = new HashSet<ISystemDevice>();

        protected override void Clear()
        {
            _devices.Clear();

            // A Clear notification carries neither an old nor a new list.
            DevicesChanged?.Invoke(this,
                new ListChangedEventArgs<ISystemDevice>(
                    null,
                    null,
                    ListAction.Clear));
        }

        /// <summary>
        /// Only a project load update is compared; other callers reach this class through the created and
        /// deleted callbacks.
        /// </summary>
        protected override void LoadFromModel(UpdateCallerType callerType)
        {
            if (callerType != UpdateCallerType.ProjectLoader)
            {
                return;
            }

            //Check for devices that had been removed during a silent update.
            if ((_devices.Count != Model.Devices.Count) || Model.DeviceListChangedDuringSilentUpdate)
            {
                // For example, with _devices {A, B} and model {B, C}, the counts are equal, so
                // this runs only if the silent-update flag is set. It then reports A as deleted
                // and C as inserted.
                var oldDevices = new List<ISystemDevice>();
                var newDevices = new List<ISystemDevice>();

                foreach (var device in _devices)
                {
                    if (!Model.Devices.Contains(device))
                    {
                        oldDevices.Add(device);
                    }
                }

                // Stale devices are removed first, so afterwards the set matches the model.
                _devices.ExceptWith(oldDevices);

                foreach (var device in Model.Devices)
                {
                    // HashSet.Add returns false for devices already known, so only genuinely new
                    // devices are collected.
                    if (_devices.Add(device))
                    {
                        newDevices.Add(device);
                    }
                }

                // Deletions are raised before insertions, and an empty list raises no event.
                if (oldDevices.Count > 0)
                {
                    DevicesChanged?.Invoke(this,
                            new ListChangedEventArgs<ISystemDevice>(
                                    oldDevices,
                                    null,
                                    ListAction.Delete));
                }

                if (newDevices.Count > 0)
                {
                    DevicesChanged?.Invoke(this,
                            new ListChangedEventArgs<ISystemDevice>(
                                    null,
                                    newDevices,
                                    ListAction.Insert));
                }
            }
        }

        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            // The name attribute gets its own event and returns early, so name changes never also
            // raise AttributeChanged.
            if (attribute.Descriptor == attribute.Owner.NameAttributeDescriptor)
            {
                DeviceNameChanged?.Invoke(this,
                        new DeviceNameChangedEventArgs(attribute.Owner.ID, attribute.TextValue));
                return;
            }

            AttributeChanged?.Invoke(this,
                    new DeviceAttributeChangedEventArgs(attribute));
        }

        protected override void OnDevicesCreated(ISystemDevice[] devices)
        {
            // Subscribers are notified before _devices is updated; the array is copied into a new
            // list for the event.
            DevicesChanged?.Invoke(this,
                    new ListChangedEventArgs<ISystemDevice>(
                            null,
                            new List<ISystemDevice>(devices),
                            ListAction.Insert));

            foreach (var device in devices)
            {
                // A device already in the set is not added twice.
                _devices.Add(device);
            }
        }

        protected override void OnDevicesDeleted(ISystemDevice[] devices)
        {
            // The deletion is announced first and then the devices are dropped from the set;
            // devices not in the set are ignored.
            DevicesChanged?.Invoke(this,
                    new ListChangedEventArgs<ISystemDevice>(
                            new List<ISystemDevice>(devices),
                            null,
                            ListAction.Delete));

            foreach (var device in devices)
            {
                _devices.Remove(device);
            }
        }

        private void OnShowFileLoaded()
        {
            ShowFileLoaded?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Adapts the show file manager's event signature and re-raises it as this observer's
        /// ShowFileLoaded.
        /// </summary>
        private void HandleOnShowFileLoaded(object sender, System.EventArgs e)
        {
            OnShowFileLoaded();
        }

    }
}
