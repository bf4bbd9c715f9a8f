/*
 * Reads one property of a content object and sends its value out of the "OutputValue" data port.
 * The object comes from the block's object setting and the property from its "TargetProperty"
 * setting; when either changes, the RuntimeProperty is looked up again and the value is pushed.
 * The block also pushes on initialization, on each run, and when the content model reports a
 * change to that same property, but it skips that last case when the block has a RunEvent port.
 * Object references from the settings are released when replaced and on destroy, and the model
 * subscription is then removed.
 */
using Torverex.Base.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class GetObjectPropertyRuntimeBlock : RuntimeBlock
    {
        #region Constructors

        #region GetObjectPropertyRuntimeBlock(...)

        public GetObjectPropertyRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, RuntimeContent runtimeContent, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            :base(owner, notifyInitialized, GetObjectPropertyBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _runtimeContent = runtimeContent;
            // From here the block owns this reference; it is released when replaced or in
            // OnDestroy.
            _runtimeContentObject = GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(GetObjectPropertyBlock.PropertyObject);
            // Subscribes to property changes across the whole content model; the handler keeps
            // only changes to the resolved target property, matched by reference.
            runtimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        #endregion
        #endregion
        #region Public Methods and Properties

        #endregion
        #region Protected Methods and Properties

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _runtimeContentObject?.Release();
            _runtimeContentObject = null;
            // The handler is removed from the same model instance it was attached to in the
            // constructor.
            _runtimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // If the setting yields the object already held, that returned reference is released
            // instead of stored, so the object is held once. A different object releases the old
            // one and the target property is resolved again against it.
            if (property.Descriptor == GetObjectPropertyBlock.PropertyObject)
            {
                var newObject = ((ContentObjectRuntimeBlockProperty) property).Value;
                if (newObject != _runtimeContentObject)
                {
                    _runtimeContentObject?.Release();
                    _runtimeContentObject = newObject;
                    ResolveTargetProperty();
                }
                else
                    newObject?.Release();
            }
            else if (property.Descriptor.Identifier == "TargetProperty")
            {
                // The property is resolved against the current object; it is resolved again
                // when the object setting changes.
                _targetPropertyId = ((ValueDescriptionPairRuntimeBlockProperty<StringDescriptionPair>) property).Value?.Id;
                ResolveTargetProperty();
            }
            // Runs after every property change, including unrelated settings; it does nothing
            // while no target property is resolved.
            PushValue();
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            if (property.Descriptor.Identifier == "TargetProperty")
            {
                _targetPropertyId = ((ValueDescriptionPairRuntimeBlockProperty<StringDescriptionPair>) property).Value?.Id;
                ResolveTargetProperty();
                // This check only skips a pointless call, because PushValue also returns early
                // when no property was resolved.
                if (_runtimeContentObject != null)
                {
                    PushValue();
                }
            }
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);
            if (property.Descriptor.Identifier == "TargetProperty")
            {
                // Both are cleared so that a later object change cannot resolve a property from a
                // removed setting.
                _targetProperty = null;
                _targetPropertyId = null;
            }
        }

        /// <summary>
        /// Looks the property named by _targetPropertyId up on the current object; no object or
        /// an unknown Id leaves it null.
        /// </summary>
        private void ResolveTargetProperty()
        {
            _targetProperty = null;
            // The ?. chain yields null when no object is held, so the descriptor is looked up only
            // when an object exists.
            var descriptor = _runtimeContentObject?.Type.ContentClass.GetPropertyDescriptionByIdentifier(_targetPropertyId);
            if (descriptor != null)
                _targetProperty = _runtimeContentObject.GetProperty(descriptor);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            // Always completes in a single run without waiting on other blocks.
            PushValue();
            return true;
        }

        protected override void OnInitialized()
        {
            PushValue();
        }

        #endregion
        #region Private Methods and Properties

        private readonly RuntimeContent _runtimeContent;
        private RuntimeContentObject _runtimeContentObject;
        private RuntimeProperty _targetProperty;
        private string _targetPropertyId;

        private void PushValue()
        {
            if (_targetProperty == null)
                return;
            var value = _targetProperty.Value;
            // If the port is missing or is not a data port, nothing is pushed.
            var outPort = GetPort("OutputValue") as RuntimeDataPort;
            outPort?.SetValueFromOwner(this, value);
        }

        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        {
            // Changes to other properties in the model are filtered out by reference comparison,
            // not by id.
            if (!ReferenceEquals(e.Value, _targetProperty))
                return;
            // With a RunEvent port, the block outputs only when it runs or its settings change;
            // without one, model changes go straight to the output.
            if (GetPort(EventTriggeredBlock.RunEvent) == null)
                PushValue();
        }

        #endregion

    }
}
