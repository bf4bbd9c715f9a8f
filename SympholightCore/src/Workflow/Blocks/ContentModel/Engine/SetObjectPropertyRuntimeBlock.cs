/*
 * Writes a value into one property of a content object. The object comes from the object setting
 * and the RuntimeProperty from the "TargetProperty" setting; a change to either looks the property
 * up again. A run performs the write only when the RunEvent port starts it, or, on blocks without
 * that port, when a data port starts it. The value comes from a "NewValue" setting if one exists,
 * otherwise from a "NewValue" port, and it is converted to the type of the property's current
 * value before SetValue.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Data;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class SetObjectPropertyRuntimeBlock : RuntimeBlock
    {
        #region Constructors

        public SetObjectPropertyRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, object designTimeBlockIdentifier)
            :base(owner, notifyInitialized, SetObjectPropertyBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // Owned until it is replaced in OnPropertyChanged or released in OnDestroy; the target
            // property is resolved later from the TargetProperty setting.
            _runtimeContentObject = GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SetObjectPropertyBlock.PropertyObject);
        }

        #endregion
        #region Public Methods and Properties

        #endregion
        #region Protected Methods and Properties

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _runtimeContentObject?.Release();
            _runtimeContentObject = null;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (property.Descriptor == SetObjectPropertyBlock.PropertyObject)
            {
                var newObject = ((ContentObjectRuntimeBlockProperty) property).Value;
                if (newObject != _runtimeContentObject)
                {
                    _runtimeContentObject?.Release();
                    _runtimeContentObject = newObject;
                    // After an object change, the current "TargetProperty" setting is read back so
                    // the same property id is looked up on the new object; if the setting is
                    // missing, nothing is resolved.
                    ResolveTargetProperty((GetProperty("TargetProperty") as ValueDescriptionPairRuntimeBlockProperty<StringDescriptionPair>)?.Value?.Id);
                }
                else
                    newObject?.Release();
            }
            else if (property.Descriptor.Identifier == "TargetProperty")
            {
                ResolveTargetProperty(((ValueDescriptionPairRuntimeBlockProperty<StringDescriptionPair>) property).Value?.Id);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            if (property.Descriptor.Identifier == "TargetProperty")
            {
                ResolveTargetProperty(((ValueDescriptionPairRuntimeBlockProperty<StringDescriptionPair>) property).Value?.Id);
            }
        }

        /// <summary>
        /// Looks the target property up by its Id on the current object; no object or an unknown
        /// Id leaves it null.
        /// </summary>
        private void ResolveTargetProperty(string targetPropertyId)
        {
            _targetProperty = null;
            var descriptor = _runtimeContentObject?.Type.ContentClass.GetPropertyDescriptionByIdentifier(targetPropertyId);
            if (descriptor != null)
                _targetProperty = _runtimeContentObject.GetProperty(descriptor);
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);
            if (property.Descriptor.Identifier == "TargetProperty")
                _targetProperty = null;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            var eventInPort = initiator as RuntimeEventInPort;
            var hasEventInPort = GetPort(EventTriggeredBlock.RunEvent) != null;
            // A block with a RunEvent port ignores data port changes and writes only on that
            // event. Without that port, any incoming data value triggers the write, and any other
            // initiator does nothing.
            if ((hasEventInPort && eventInPort != null && ReferenceEquals(eventInPort.PortDescriptor, EventTriggeredBlock.RunEvent))
                || (!hasEventInPort && initiator is RuntimeDataPort))
                PerformChange();
            return true;
        }

        #endregion
        #region Private Methods and Properties

        private RuntimeContentObject _runtimeContentObject;
        private RuntimeProperty _targetProperty;

        private void PerformChange()
        {
            if (_targetProperty == null)
                return;
            
            object newValue;
            var newValuePort = GetPort("NewValue") as RuntimeDataPort;
            var newValueProperty = GetProperty("NewValue");
            // The setting takes priority over the port when both exist; with neither, there is
            // nothing to write.
            if (newValueProperty != null)
                newValue = newValueProperty.Value;
            else if (newValuePort != null)
                newValue = newValuePort.GetCurrentValue();
            else
                return;

            // The target type is the runtime type of the property's current value, so that value
            // must be non-null. For an enum, the new value is converted to that enum, for example
            // 1 becomes the member whose underlying value is 1. Other mismatched types go through
            // Convert.ChangeType, for example a double 2.0 written to an int property becomes 2; a
            // value of the same type is passed unchanged.
            if(_targetProperty.Value.GetType().IsEnum)
                _targetProperty.SetValue(Enum.ToObject(_targetProperty.Value.GetType(), newValue));
            else
                _targetProperty.SetValue(_targetProperty.Value.GetType() != newValue.GetType()
                    ? Convert.ChangeType(newValue, _targetProperty.Value.GetType())
                    : newValue);
        }

        #endregion
    }
}
