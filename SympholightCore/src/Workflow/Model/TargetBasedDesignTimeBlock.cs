using Torverex.Base.Data;
using Torverex.Contracts.Internal.EventArgs;
using Newtonsoft.Json.Linq;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Implementation of <see cref="IDesignTimeBlock"/> for use in <see cref="IWorkflowModelConnector"/> implementations
    /// and can provide a base on which component such as <see cref="BlockViewModel"/> can be derived with additional logic
    /// build on top of it.
    /// </summary>
    public abstract class TargetBasedDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// The category text used for the target id property.
        /// </summary>
        public static readonly string TargetIdCategoryText = "Target";

        /// <summary>
        /// Remembers the id of a selected target whose instance was removed, so the selection can
        /// be restored if an instance with the same id is added back later.
        /// </summary>
        private string? _previousTargetId;

        /// <summary>
        /// Initializes an instance of the <see cref="TargetBasedDesignTimeBlock"/> class.
        /// </summary>
        /// <param name="blockId">The identifier of the block that is being created. It cannot be empty or null.</param>
        /// <param name="owner">The <see cref="IDesignTimeWorkflowModel"/> that owns this block. It cannot be empty or null.</param>
        /// <param name="type">The <see cref="IBlockType"/> that defines this block. It cannot be empty or null.</param>
        /// <param name="targetId">The target Id that identifies the target this block will control. It cannot be empty or null.</param>
        /// <param name="posX">The horizontal Unit position (in relation to it contained in a <see cref="IWorkflowTabModel"/>). A pixel
        /// position can be calculated by multiplying this value by <see cref="BlockViewModel.UnitSize"/>.</param>
        /// <param name="posY">The vertical Unit position (in relation to it contained in a <see cref="IWorkflowTabModel"/>). A pixel
        /// position can be calculated by multiplying this value by <see cref="BlockViewModel.UnitSize"/>.</param>
        /// <param name="scheduleMode">The scheduling mode of the block.</param>
        /// <param name="scheduleInstance">An identifier for schedule instance to be applied to the created block.</param>
        /// <param name="tabView">The tab that contains this block. It cannot be empty or null.</param>
        /// <param name="connectorNameMinWidth">The minimum width pre-defined for the connector name boxes created for this block.</param>
        protected TargetBasedDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId,
               double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode,
               Guid scheduleInstance, double connectorNameMinWidth = 80d)
               : this(owner, type, targetId, null, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 
                   connectorNameMinWidth)
        {
        }

        /// <summary>
        /// Puts the TargetId property first in the property list, gives it a value and a list of
        /// choices, and subscribes to the owner and instance events that keep both current.
        /// </summary>
        protected TargetBasedDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, 
               string targetId, string? hardwareId, double posX, double posY, Guid tabView, Guid blockId, 
               WorkflowScheduleModes scheduleMode, Guid scheduleInstance, 
               double connectorNameMinWidth = 80d)
               : base(owner, type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 
                     connectorNameMinWidth)
        {

            // Create properties "extra" properties
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(Properties);
            // TargetId goes in at index 0, and the cast below relies on it staying first.
            properties.InsertRange(0, CreateDesignTimeProperties(new BlockPropertyDescriptor[] { TargetBasedBlock.TargetId }));

            IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp =
                (IDesignTimeBlockProperty<StringDescriptionPair>)properties[0]; // TargetId is the first one
            StringDescriptionPair selectedValue;

            if (!string.IsNullOrEmpty(TargetId))
            {
                // The fallback pair below, built from the display name alone, is used when no id
                // is set.
                selectedValue = new StringDescriptionPair(TargetId, TargetDisplayName);
            }
            else
            {
                selectedValue = new StringDescriptionPair(TargetDisplayName);
            }

            // With an empty name the placeholder keeps the combo box from showing a blank entry.
            if (string.IsNullOrEmpty(selectedValue.Name))
            {
                selectedValue.Name = "<not set>";
            }

            targetIdProp.Value = selectedValue;


            // Update targetId available values
            List<StringDescriptionPair> availableTargets = GetAvailableTargetInstances();

            // On project loading... this is necesary for the combobox use a value instance instead of a "similar" tuple
            if (!availableTargets.Contains(selectedValue))
            {
                // Temporary empty item
                availableTargets.Insert(0, selectedValue);
            }

            ((DesignTimeBlockProperty<StringDescriptionPair>)targetIdProp).SetAvailableValues(availableTargets);

            // Properties are set before IsTargetValid and before the owner events are hooked, so a
            // handler never runs against a block that has no TargetId property.
            SetProperties(properties);
            IsTargetValid = !string.IsNullOrEmpty(TargetId);

            // Adding a twisted way to get to the target
            if(Owner.AvailableTargetInstances.TryGetValue(Type, out List<TargetInstance>? availableTargetInstances))
            {
                // Every instance of this type is subscribed, not just the selected one, so renames
                // of other targets also refresh the entries in the available list.
                for(int i=0; i < availableTargetInstances.Count; i++)
                {
                    availableTargetInstances[i].DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;
                    if (availableTargetInstances[i].Id.Equals(targetId))
                    {
                        TargetDisplayName = availableTargetInstances[i].DisplayName;
                    }
                }
            }

            // To update the valid status when the model changes
            Owner.TargetInstancesChanged += HandleOwnerTargetInstancesChanged;
            // Every subscription here has a matching unsubscription in OnDestroy; add or remove
            // them in pairs, or a destroyed block keeps receiving owner events.
            Owner.UsedTargetInstancesChanged += HandleOwnerUsedTargetInstancesChanged;
            Owner.SilentUpdateEnded += HandleOwnerSilentUpdateEnded;
        }

        /// <summary>
        /// Frees any memory/resources used by this instance right before it gets destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Owner.TargetInstancesChanged -= HandleOwnerTargetInstancesChanged;
            Owner.UsedTargetInstancesChanged -= HandleOwnerUsedTargetInstancesChanged;
            Owner.SilentUpdateEnded -= HandleOwnerSilentUpdateEnded;

            // This detaches from the instances in the list as it is now, so instances that were
            // removed earlier must already have been detached in
            // HandleOwnerTargetInstancesChanged.
            if(Owner.AvailableTargetInstances.TryGetValue(Type, out List<TargetInstance>? availableTargetInstances))
            {
                for (int i = 0; i < availableTargetInstances.Count; i++)
                {
                    availableTargetInstances[i].DisplayNameChanged -= HandleTargetInstanceDisplayNameChanged;
                }
            }
        }

        /// <summary>
        /// Handles any specific implementation for when the name of the target has changed.
        /// </summary>
        /// <param name="oldValue">The old value of the <see cref="IDesignTimeBlock.TargetDisplayName"/> property.</param>
        /// <param name="newValue">The new value of the <see cref="IDesignTimeBlock.TargetDisplayName"/> property.</param>
        protected override void OnTargetDisplayNameChanged(string oldValue, string newValue)
        {
            base.OnTargetDisplayNameChanged(oldValue, newValue);
            // The list is rebuilt first, and then the selected value's Name is brought into line,
            // so the entry shown and the selection both carry the new name.
            RebuildTargetIdPropertyAvailableList();
            IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp = GetProperty(TargetBasedBlock.TargetId);
            if (targetIdProp != null)
            {
                // The name is only written when it differs, which avoids a redundant display
                // notification.
                if(targetIdProp.Value?.Name != null && !targetIdProp.Value.Name.Equals(newValue))
                {
                    // Here we "copy" the newValue string onto the value string so there's parity
                    targetIdProp.Value.Name = newValue;
                    targetIdProp.NotifyPotentialDisplayValueChanged();
                }
                
            }
        }

        /// <summary>
        /// Handles any specific implementation for when the value of the target identifier has changed.
        /// </summary>
        /// <param name="oldTargetId">The old value of the <see cref="IDesignTimeBlock.TargetId"/> property.</param>
        /// <param name="newTargetId">The new value of the <see cref="IDesignTimeBlock.TargetId"/> property.</param>
        protected override void OnTargetIdChanged(string oldTargetId, string newTargetId)
        {
            // Runs the base handling first; the selected pair is then updated in place so the
            // property keeps its own object instead of getting a new one.
            base.OnTargetIdChanged(oldTargetId, newTargetId);

            // Updating the hardwareId if needed
            if (Owner.BlockDictionary.TryGetValue(Type, out DesignTimeBlockFactory? factory))
            {
                // Only device-based factories map a target to a hardware id, so other blocks keep
                // their current HardwareId.
                if(factory is DeviceBasedDesignTimeBlockFactory deviceBasedBlockFactory)
                {
                    HardwareId = deviceBasedBlockFactory.GetHardwareIdForTarget(newTargetId);
                }
            }

            IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp = GetProperty(TargetBasedBlock.TargetId);
            if(targetIdProp?.Value != null && !targetIdProp.Value.Id.Equals(newTargetId))
            {
                targetIdProp.Value.Id = newTargetId;
                targetIdProp.Value.Name = TargetDisplayName; // Also the name, if this change is a consequence of configuring an instance
                ((DesignTimeBlockProperty<StringDescriptionPair>)targetIdProp).SetAvailableValues(GetAvailableTargetInstances());
            }
        }

        /// <summary>
        /// When the TargetId property changes, TargetId, the display name and the valid flag are
        /// taken from the selected pair; a null value clears all three.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if(property.Descriptor == TargetBasedBlock.TargetId)
            {
                // When the targetId changes (it can be due to change or new setting or project loading)
                IDesignTimeBlockProperty<StringDescriptionPair> typedProp =
                    (IDesignTimeBlockProperty<StringDescriptionPair>)property;

                if (typedProp.Value != null)
                {
                    TargetId = typedProp.Value.Id;
                    TargetDisplayName = typedProp.Value.Name;
                    IsTargetValid = !string.IsNullOrEmpty(TargetId);
                    CalculationFailed = false;
                }
                else
                {
                    TargetId = null;
                    TargetDisplayName = string.Empty;
                    IsTargetValid = false;
                }

                CalculationFailed = false;
            }   
        }

        /// <summary>
        /// Rebuilds the available values for the target id property.
        /// </summary>
        protected void RebuildTargetIdPropertyAvailableList()
        {
            // This does nothing while the owner is in a silent update;
            // HandleOwnerSilentUpdateEnded runs the rebuild again once the update ends.
            if (!Owner.SilentUpdate)
            {
                IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp = GetProperty(TargetBasedBlock.TargetId);
                if (targetIdProp != null)
                {
                    List<StringDescriptionPair> availableTargets = GetAvailableTargetInstances();

                    // The current target is taken out of the free list once it is used, so it is
                    // added back here so the selection still shows in the list.
                    if (!string.IsNullOrEmpty(TargetId))
                    {
                        bool targetExists = false;

                        for (int i = 0; i < availableTargets.Count; i++)
                        {
                            if (availableTargets[i].Id.Equals(TargetId))
                            {
                                targetExists = true;
                                break;
                            }
                        }

                        string targetDisplayName = TargetDisplayName;

                        if (!targetExists)
                        {
                            // If this target does not exist in the list, we must add it anyway. This
                            // is a special case that should be handled as soon as possible in the
                            // processing of scenes. As a temporary workaround, we add it.
                            if (Owner.AvailableTargetInstances.TryGetValue(
                                    Type,
                                    out List<TargetInstance>? availableInstances))
                            {
                                // If several instances share the id, the last match supplies the
                                // name.
                                for (int i = 0; i < availableInstances.Count; i++)
                                {
                                    if (availableInstances[i].Id == TargetId)
                                    {
                                        targetDisplayName = availableInstances[i].DisplayName;
                                    }
                                }
                            }

                            availableTargets.Insert(0, new StringDescriptionPair(TargetId, targetDisplayName));
                        }
                    }
                    else
                    {
                        // With no target set, the descriptor's initial value goes first in the
                        // list as the empty choice.
                        availableTargets.Insert(0, TargetBasedBlock.TargetId.InitialValue);
                    }

                    ((DesignTimeBlockProperty<StringDescriptionPair>)targetIdProp).SetAvailableValues(availableTargets);
                }
            }
        }

        private void HandleOwnerSilentUpdateEnded(object? sender, EventArgs e)
        {
            RebuildTargetIdPropertyAvailableList();
        }

        private void HandleOwnerUsedTargetInstancesChanged(object? sender, TargetInstanceCollectionChangedEventArgs e)
        {
            // Type is checked for null here, unlike in HandleOwnerTargetInstancesChanged.
            if(e.Type != null && e.Type.Equals(Type))
            {
                RebuildTargetIdPropertyAvailableList();
            }
        }

        private void HandleOwnerTargetInstancesChanged(object? sender, TargetInstanceCollectionChangedEventArgs e)
        {
            // Useless event for other types...
            if (e.Type.Equals(Type))
            {
                // Removed / changed
                if(e.OldItems != null)
                {
                    // A replace action raises OldItems and NewItems together, so an instance
                    // removed and re-added with the same id is reselected in the NewItems pass
                    // below.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        TargetInstance oldTargetInstance = (TargetInstance)e.OldItems[i];
                        oldTargetInstance.DisplayNameChanged -= HandleTargetInstanceDisplayNameChanged;
                        
                        // If this is the targetId, clean it up
                        if(TargetId != null && TargetId.Equals(oldTargetInstance.Id))
                        {
                            // Saved before the value is cleared, because clearing the value sets
                            // TargetId to null through OnPropertyChanged.
                            _previousTargetId = TargetId;
                            IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp = GetProperty(TargetBasedBlock.TargetId);
                            if (targetIdProp.Value != null)
                            {
                                targetIdProp.Value = null;
                            }
                        }
                    }
                }
                
                // Added / changed
                if(e.NewItems != null)
                {
                    TargetInstance? newSelectedInstance = null;

                    for(int i = 0; i < e.NewItems.Count; i++)
                    {
                        TargetInstance newTargetInstance = (TargetInstance)e.NewItems[i];
                        newTargetInstance.DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;

                        if(newTargetInstance.Id == _previousTargetId)
                        {
                            newSelectedInstance = newTargetInstance;
                        }
                    }

                    // The previous target is restored only if nothing else was selected in the
                    // meantime, so a choice the user makes is never overwritten.
                    if (newSelectedInstance != null && TargetId == null)
                    {
                        IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp = GetProperty(TargetBasedBlock.TargetId);
                        targetIdProp.SetValue(new StringDescriptionPair(newSelectedInstance.Id, newSelectedInstance.DisplayName));
                        _previousTargetId = null;
                    }
                }
                // Runs after both passes, so the list reflects the removals and the additions
                // together.
                RebuildTargetIdPropertyAvailableList();
            }
            
        }

        /// <summary>
        /// The matching entry is renamed in place so the combo box keeps the same item instance.
        /// </summary>
        private void HandleTargetInstanceDisplayNameChanged(object? sender, ValueChangedEventArgs<string> e)
        {
            // Finding the available value in the TargetIdProperty does not require the use of the silentUpdate property in Owner
            IDesignTimeBlockProperty<StringDescriptionPair> targetIdProp = GetProperty(TargetBasedBlock.TargetId);
            if (targetIdProp != null)
            {
                TargetInstance updatedInstance = (TargetInstance)sender;
                for (int i = 0; i < targetIdProp.AvailableValues.Count; i++)
                {
                    StringDescriptionPair currentValue = targetIdProp.AvailableValues[i];
                    if (currentValue.Id == updatedInstance.Id)
                    {
                        // Should keep being the same object in both places...
                        currentValue.Name = updatedInstance.DisplayName;
                        break;
                    }
                }

                if(TargetId == updatedInstance.Id)
                {
                    TargetDisplayName = updatedInstance.DisplayName;
                }
                
            }
        }

        private List<StringDescriptionPair> GetAvailableTargetInstances()
        {
            List<StringDescriptionPair> result = new List<StringDescriptionPair>();

            if (Owner.AvailableTargetInstances.TryGetValue(Type, out List<TargetInstance>? availableInstances))
            {
                if (!Owner.UsedTargetInstances.TryGetValue(Type, out HashSet<string>? usedInstances))
                {
                    usedInstances = new HashSet<string>();
                }
                for (int i = 0; i < availableInstances.Count; i++)
                {
                    // Instances used by another block are dropped unless the type allows several
                    // blocks per target.
                    if (Type.AllowsMultipleInstancesPerTarget || !usedInstances.Contains(availableInstances[i].Id))
                    {
                        result.Add(new StringDescriptionPair(availableInstances[i].Id, availableInstances[i].DisplayName));
                    }
                }
            }

            return result;
        }
    }
}
