/*
 * Design-time side of a block that sets one property of a content object. When the Object block
 * property changes, the block moves its rename, removal and release handlers to the new object's
 * owner and builds the selectable target list from the object's class. It keeps the earlier target
 * selection only if that selection is still offered. When the target changes, the block derives a
 * New Value block property descriptor and a data port descriptor from the chosen content property.
 * EnsureInterchangableNewValue then rebuilds the ports and the property list. New Value becomes an
 * interchangeable input when both descriptors exist, a plain port when only the port exists, and
 * otherwise nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Base.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
    internal sealed class SetObjectPropertyDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        public SetObjectPropertyDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, SetObjectPropertyBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, null)
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Handlers are attached only while an object is set, so they are detached only if one
            // is still held.
            if (_contentObject != null)
            {
                _contentObject.Owner.ReleaseSuggested -= HandleDesignTimeContentReleaseSuggested;
                _contentObject.Owner.PropertyChanged -= HandleDesignTimeContentPropertyChanged;
                _contentObject.Owner.ElementsChanged -= HandleDesignTimeContentElementsChanged;
            }
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            if (property.Descriptor == SetObjectPropertyBlock.PropertyObject)
            {
                // The previous object's owner handlers are removed before the switch, so events
                // from that owner no longer reach this block.
                if (_contentObject != null)
                {
                    _contentObject.Owner.ReleaseSuggested -= HandleDesignTimeContentReleaseSuggested;
                    _contentObject.Owner.PropertyChanged -= HandleDesignTimeContentPropertyChanged;
                    _contentObject.Owner.ElementsChanged -= HandleDesignTimeContentElementsChanged;
                }
                _contentObject = ((ContentObjectDesignTimeBlockProperty)property).Value;
                if (_contentObject != null)
                {
                    _contentObject.Owner.ReleaseSuggested += HandleDesignTimeContentReleaseSuggested;
                    _contentObject.Owner.PropertyChanged += HandleDesignTimeContentPropertyChanged;
                    _contentObject.Owner.ElementsChanged += HandleDesignTimeContentElementsChanged;

                    // The shown name follows the object, and
                    // HandleDesignTimeContentPropertyChanged keeps it current after renames.
                    TargetDisplayName = _contentObject.ToString();
                }

                // Without an object no target can be chosen, so the target and New Value state are
                // cleared and only the event checkbox and the Object property remain.
                if (_contentObject == null)
                {
                    _targetProperty = null;
                    _newValueBlockPropertyDescriptor = null;
                    _newValueDataPortDescriptor = null;
                    SetProperties(CreateInitialPropertyList().ToArray());
                    TargetDisplayName = string.Empty;
                }
                else
                {
                    // The previous selection is read from the current property list before that
                    // list is replaced.
                    StringDescriptionPair oldTargetPropertyValue = GetTargetPropertyValue();
                    List<StringDescriptionPair> availablePropertyValues = new List<StringDescriptionPair>();
                    _newValueBlockPropertyDescriptor = null;
                    _newValueDataPortDescriptor = null;

                    bool validOldTargetPropertyValue = false;
                    // Walks every property the class has, inherited ones included. A property is
                    // offered only when it has runtime read-write access and yields at least one
                    // New Value form, either a block property or a data port.
                    for (int index = 0; index < _contentObject.Type.ContentClass.InheritedProperties.Count; index++)
                    {
                        ContentObjectPropertyDescriptor contentPropertyDescriptor = _contentObject.Type.ContentClass.InheritedProperties[index];
                        if (contentPropertyDescriptor.Access.HasFlag(ContentObjectPropertyAccess.RuntimeReadWrite))
                        {
                            var newPropertyDescriptor = ContentModelDescriptorConverter.CreateWorkflowBlockPropertyDescriptor(contentPropertyDescriptor, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "New Value", "NewValue");
                            var newDataPortDescriptor = ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(contentPropertyDescriptor, PortDirection.In, AllowedPortModes.Passive, "New Value", "NewValue");
                            if ((newDataPortDescriptor != null) || (newPropertyDescriptor != null))
                            {
                                availablePropertyValues.Add(new StringDescriptionPair(contentPropertyDescriptor.Identifier, contentPropertyDescriptor.DisplayName));
                                // Matching is by Identifier, so a selection survives a switch to
                                // another object whose class has a property with the same
                                // Identifier.
                                if ((oldTargetPropertyValue != null) && (contentPropertyDescriptor.Identifier == oldTargetPropertyValue.Id))
                                {
                                    _newValueBlockPropertyDescriptor = newPropertyDescriptor;
                                    _newValueDataPortDescriptor = newDataPortDescriptor;
                                    validOldTargetPropertyValue = true;
                                }
                            }
                        }
                    }

                    // A selection the new object does not offer is dropped, and the new
                    // TargetProperty starts empty.
                    if (!validOldTargetPropertyValue)
                    {
                        oldTargetPropertyValue = null;
                        _targetProperty = null;
                    }

                    var initialProperties = CreateInitialPropertyList();

                    // A fresh TargetProperty descriptor is built each time, with the surviving
                    // selection as its default value.
                    StringDescriptionPairBlockPropertyDescriptor targetPropertyDescriptor = new StringDescriptionPairBlockPropertyDescriptor(
                        "TargetProperty",
                        "Target Property",
                        oldTargetPropertyValue,
                        WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                        "Select the object property to change.",
                        "Target Settings");

                    // CreateDesignTimeProperties returns a list, and the first entry is taken as
                    // the property made from this single descriptor.
                    _targetProperty = (ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair>)CreateDesignTimeProperties(targetPropertyDescriptor)[0];
                    _targetProperty.SetAvailableValues(availablePropertyValues);
                    initialProperties.Add(_targetProperty);

                    SetProperties(initialProperties);
                }

                // Rebuilds the ports from the New Value descriptors chosen above, then sets the
                // property list again from the event checkbox, Object and TargetProperty.
                EnsureInterchangableNewValue();
            }
            else if (property == _targetProperty)
            {
                // The New Value descriptors are rebuilt from the newly selected target. If the
                // target is not found or is not read-write at runtime, they stay null and no New
                // Value input is created.
                _newValueBlockPropertyDescriptor = null;
                _newValueDataPortDescriptor = null;
                DesignTimeContentObject contentObject = this.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SetObjectPropertyBlock.PropertyObject);
                // A saved selection that carries only a name gets its Id filled in before the
                // lookup below.
                UpdateTargetProperty(contentObject, ref _targetProperty);
                ContentObjectPropertyDescriptor contentPropertyDescriptor = contentObject?.Type.ContentClass.GetPropertyDescriptionByIdentifier(_targetProperty.Value?.Id);
                if (contentPropertyDescriptor != null)
                {
                    if (contentPropertyDescriptor.Access.HasFlag(ContentObjectPropertyAccess.RuntimeReadWrite))
                    {
                        var newPropertyDescriptor = ContentModelDescriptorConverter.CreateWorkflowBlockPropertyDescriptor(contentPropertyDescriptor, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "New Value", "NewValue");
                        var newDataPortDescriptor = ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(contentPropertyDescriptor, PortDirection.In, AllowedPortModes.Passive, "New Value", "NewValue");
                        if (newDataPortDescriptor != null || newPropertyDescriptor != null)
                        {
                            _newValueBlockPropertyDescriptor = newPropertyDescriptor;
                            _newValueDataPortDescriptor = newDataPortDescriptor;
                        }
                    }
                }

                EnsureInterchangableNewValue();
            }

            base.OnPropertyChanged(property);

            if (property.Descriptor == EventTriggeredBlock.IsEventBased)
            {
                // An event-based block is offered the Run event port. This field is read by the
                // next UpdatePorts call.
                _runInEventPortDescriptor = ((IDesignTimeBlockProperty<bool>)property).Value ? EventTriggeredBlock.RunEvent : null;
            }
        }

        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            // Records whether New Value is currently a port or a property, so the next UpdatePorts
            // rebuild keeps that choice.
            _newValueInputType = interchangeableInput.CurrentContentType;
        }

        private static void UpdateTargetProperty(DesignTimeContentObject contentObject, ref ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> targetProperty)
        {
            // Upgrading for old blocks with only the property name saved
            var value = targetProperty.Value;
            // There is nothing to upgrade when no selection exists or when it already has an Id.
            // For example, a value with an empty Id and Name "Opacity" gets the Identifier of the
            // class property whose display name is "Opacity". If no property matches, the Id stays
            // empty.
            if (value == null || !string.IsNullOrEmpty(value.Id))
            {
                return;
            }
            ContentObjectPropertyDescriptor propertyDescriptor = contentObject?.Type.ContentClass.GetPropertyDescriptionByDisplayName(value.Name);
            if (propertyDescriptor != null)
            {
                value.Id = propertyDescriptor.Identifier;
            }
        }

        private StringDescriptionPair GetTargetPropertyValue()
        {
            // Returns the first property with the TargetProperty identifier, or null when there is
            // none.
            foreach (var blockProperty in Properties)
            {
                if (blockProperty.Descriptor.Identifier == "TargetProperty")
                {
                    return ((ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair>)blockProperty).Value;
                }
            }
            return null;
        }

        private IDesignTimeBlockProperty GetProperty(string identifier)
        {
            foreach (var blockProperty in Properties)
            {
                if (blockProperty.Descriptor.Identifier == identifier)
                {
                    return blockProperty;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the event checkbox and then the Object property, skipping either one if absent.
        /// Every other property is left out, and the caller must add it back.
        /// </summary>
        private List<IDesignTimeBlockProperty> CreateInitialPropertyList()
        {
            var newList = new List<IDesignTimeBlockProperty>();
            var eventCheckBox = GetProperty(EventTriggeredBlock.IsEventBased.Identifier);
            if (eventCheckBox != null)
            {
                newList.Add(eventCheckBox);
            }
            var objectProperty = GetProperty("Object");
            if (objectProperty != null)
            {
                newList.Add(objectProperty);
            }
            return newList;
        }

        private void UpdatePorts()
        {
            // The Run event port, when set, comes first in the port list.
            List<IPortDescriptor> portDescriptors = new List<IPortDescriptor>();
            if (_runInEventPortDescriptor != null)
                portDescriptors.Add(_runInEventPortDescriptor);

            // When both forms exist, New Value becomes one interchangeable input whose current
            // form is _newValueInputType, which starts as Port.
            if (_newValueBlockPropertyDescriptor != null && _newValueDataPortDescriptor != null)
            {
                SetInterchangeableInputs(CreateDesignTimeInterchangableInputs(new InterchangeableInputDescriptor(_newValueDataPortDescriptor, _newValueBlockPropertyDescriptor, _newValueInputType)));
            }
            else
            {
                // Otherwise any interchangeable input is removed. A port-only New Value is added
                // as a plain port, and a property-only descriptor produces no input.
                SetInterchangeableInputs(new List<IDesignTimeInterchangeableInput>());
                if (_newValueDataPortDescriptor != null)
                {
                    portDescriptors.Add(_newValueDataPortDescriptor);
                }
            }
            SetPorts(CreateDesignTimePorts(portDescriptors));
        }

        private void EnsureInterchangableNewValue()
        {
            UpdatePorts();
            var initialProperties = CreateInitialPropertyList();
            // TargetProperty is null only while no object is set, and in that case the list holds
            // just the event checkbox and the Object property.
            if (_targetProperty != null)
            {
                initialProperties.Add(_targetProperty);
            }
            SetProperties(initialProperties);
        }

        private void HandleDesignTimeContentElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_contentObject != null)
            {
                // When the selected object is among the removed elements, the Object property is
                // set to null.
                if (e.OldItems != null && e.OldItems.Contains(_contentObject))
                {
                    this.SetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SetObjectPropertyBlock.PropertyObject, null);
                }
            }
        }

        private void HandleDesignTimeContentPropertyChanged(object sender, DesignTimePropertyEventArgs e)
        {
            // Only changes to the identifier or display name property are handled, because those
            // feed the object's shown name.
            if (e.Property != null && (e.Property == e.Property.OwnerObject.GetProperty<string, string>(BaseContentClass.PropertyIdentifier)
                || e.Property == e.Property.OwnerObject.GetProperty<string, string>(BaseContentClass.PropertyDisplayName)))
            {
                // Events come from the owner, so the changed property must belong to the selected
                // object before the name is refreshed.
                if (e.Property.OwnerObject == _contentObject)
                {
                    TargetDisplayName = _contentObject.ToString();
                }
            }
        }

        private void HandleDesignTimeContentReleaseSuggested(object sender, ValueEventArgs<DesignTimeContentObject> e)
        {
            // A release suggested for the selected object clears the Object property.
            if (e.Value == _contentObject)
            {
                this.SetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SetObjectPropertyBlock.PropertyObject, null);
            }
        }

        private DesignTimeContentObject _contentObject;
        /// <summary>
        /// The TargetProperty block property, kept so it can be added back after rebuilds and
        /// recognised by reference in OnPropertyChanged. It is null while no object is set.
        /// </summary>
        private ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> _targetProperty;
        /// <summary>
        /// The New Value descriptors derived from the selected target. Either one may be null, and
        /// UpdatePorts chooses the input form from which of them are set.
        /// </summary>
        private BlockPropertyDescriptor _newValueBlockPropertyDescriptor;
        private DataPortDescriptor _newValueDataPortDescriptor;
        private InterchangeableInputType _newValueInputType = InterchangeableInputType.Port;
        private EventInPortDescriptor _runInEventPortDescriptor;
    }
}
