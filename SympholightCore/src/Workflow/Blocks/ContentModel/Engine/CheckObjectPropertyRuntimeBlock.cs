/*
 * Runtime side of a block that compares one property of a content object with a comparand and
 * writes the boolean result to the ConditionMet output port. The constructor reads the object from
 * the block's Object property and subscribes to the content's PropertyChanged event, and OnDestroy
 * releases the object and unsubscribes. A change to the Object or TargetProperty block properties
 * resolves _targetProperty again by Id. The comparison runs each time the block is run, and also
 * when the block is not event based and the content reports a change to that exact resolved
 * property.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class CheckObjectPropertyRuntimeBlock : EventTriggeredRuntimeBlock
    {
        public CheckObjectPropertyRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, RuntimeContent runtimeContent, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, CheckObjectPropertyBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // The content is kept so that OnDestroy unsubscribes from the same instance this
            // constructor subscribed to.
            _runtimeContent = runtimeContent;
            // The object reference taken here is released in OnDestroy or when OnPropertyChanged
            // replaces it with a different object.
            _runtimeContentObject = GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(CheckObjectPropertyBlock.PropertyObject);
            runtimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The field is released and then cleared, so it is not released a second time.
            _runtimeContentObject?.Release();
            _runtimeContentObject = null;
            _runtimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Descriptors are compared by reference, so only the shared PropertyObject descriptor
            // instance matches.
            if (ReferenceEquals(property.Descriptor, CheckObjectPropertyBlock.PropertyObject))
            {
                RuntimeContentObject newObject = ((ContentObjectRuntimeBlockProperty)property).Value;
                // Only a different object replaces the field. The previous object is released
                // first, and the target is resolved on the new object using the Id currently
                // selected in TargetProperty, or null if that property is absent.
                if (!ReferenceEquals(newObject, _runtimeContentObject))
                {
                    _runtimeContentObject?.Release();
                    _runtimeContentObject = newObject;
                    ResolveTargetProperty((GetProperty("TargetProperty") as ValueDescriptionPairRuntimeBlockProperty<Torverex.Base.Data.StringDescriptionPair>)?.Value?.Id);
                }
                else
                {
                    // The same object came back, so the field keeps its existing reference and the
                    // reference carried by the new value is released.
                    newObject?.Release();
                }
            }
            else if (property.Descriptor.Identifier == "TargetProperty")
            {
                // The target is resolved by Id on the current object, and again when the object
                // changes; an unknown Id leaves it null.
                ResolveTargetProperty(((ValueDescriptionPairRuntimeBlockProperty<Torverex.Base.Data.StringDescriptionPair>)property).Value?.Id);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            // A TargetProperty created after the object is already set is resolved immediately, so
            // the check has a target without waiting for a change.
            if (property.Descriptor.Identifier == "TargetProperty")
            {
                ResolveTargetProperty(((ValueDescriptionPairRuntimeBlockProperty<Torverex.Base.Data.StringDescriptionPair>)property).Value?.Id);
            }
        }

        /// <summary>
        /// Looks the target property up by its Id on the current object; no object or an unknown
        /// Id leaves it null.
        /// </summary>
        private void ResolveTargetProperty(string targetPropertyId)
        {
            // Cleared first so that a failed lookup never leaves a property of a previous object
            // in place.
            _targetProperty = null;
            ContentObjectPropertyDescriptor targetProperty = _runtimeContentObject?.Type.ContentClass.GetPropertyDescriptionByIdentifier(targetPropertyId);
            if (targetProperty != null)
                _targetProperty = _runtimeContentObject.GetProperty(targetProperty);
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);
            // Once TargetProperty is removed there is nothing to check, and PerformCheck returns
            // early.
            if (property.Descriptor.Identifier == "TargetProperty")
            {
                _targetProperty = null;
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // This block has no other blocks to wait for.
            waitingForBlocks = null;

            PerformCheck();

            return true;
        }

        private void PerformCheck()
        {
            // The field is read once into a local, which the rest of the check uses. A null target
            // or a null value returns without writing the port, so the port keeps its last value.
            RuntimeProperty targetProperty = _targetProperty;
            if (targetProperty?.Value == null)
            {
                return;
            }

            RuntimeDataPort comparandPort = GetPort("Comparand") as RuntimeDataPort;
            // A Comparand block property takes priority over a Comparand data port. With neither
            // present, the check stops without any output.
            RuntimeBlockProperty comparandProperty = GetProperty("Comparand");
            RuntimeBlockProperty<CompareOperator> compareOperatorProperty = this.GetProperty(CheckObjectPropertyBlock.PropertyCompareOperator);
            // Equals is the default when the block has no operator property.
            CompareOperator compareOperator = CompareOperator.Equals;
            if (compareOperatorProperty != null)
            {
                compareOperator = compareOperatorProperty.Value;
            }

            object comparand;
            if (comparandProperty != null)
            {
                comparand = comparandProperty.Value;
            }
            else if (comparandPort != null)
            {
                comparand = comparandPort.GetCurrentValue();
            }
            else
            {
                return;
            }

            // Without the output port there is nowhere to write a result, so no comparison is
            // made.
            RuntimeDataPort<bool> conditionMetPort = GetPort(CheckObjectPropertyBlock.PortConditionMet);
            if (conditionMetPort == null)
                return;

            // A null comparand writes nothing to the port.
            if (comparand != null)
            {
                // The target is converted to the comparand's runtime type when the two types
                // differ. For example, with target int 5, comparand double 7.5 and SmallerThan, 5
                // becomes 5.0, 5.0.CompareTo(7.5) is negative, and the port gets true.
                object target = targetProperty.Value.GetType() != comparand.GetType() ? Convert.ChangeType(targetProperty.Value, comparand.GetType()) : targetProperty.Value;

                IComparable candidate = target as IComparable;
                IComparable expected = comparand as IComparable;

                // If either side is not IComparable, only equality can be tested, so the operator
                // is ignored and object.Equals decides the result.
                if (candidate == null || expected == null)
                {
                    conditionMetPort.SetValueFromOwner(this, Equals(target, comparand));
                    return;
                }

                // An operator not listed here leaves the port unchanged.
                switch (compareOperator)
                {
                    case CompareOperator.Equals:
                        conditionMetPort.SetValueFromOwner(this, candidate.CompareTo(expected) == 0);
                        break;
                    case CompareOperator.SmallerThan:
                        conditionMetPort.SetValueFromOwner(this, candidate.CompareTo(expected) < 0);
                        break;
                    case CompareOperator.GreaterThan:
                        conditionMetPort.SetValueFromOwner(this, candidate.CompareTo(expected) > 0);
                        break;
                    case CompareOperator.SmallerThanOrEquals:
                        conditionMetPort.SetValueFromOwner(this, candidate.CompareTo(expected) <= 0);
                        break;
                    case CompareOperator.GreaterThanOrEquals:
                        conditionMetPort.SetValueFromOwner(this, candidate.CompareTo(expected) >= 0);
                        break;
                }
            }
        }

        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        {
            // Only a change to the exact resolved RuntimeProperty instance triggers a check, and
            // only when the block is not event based. An event-based block checks only when it is
            // run.
            if (ReferenceEquals(e.Value, _targetProperty) && !GetPropertyValue(EventTriggeredBlock.IsEventBased))
            {
                PerformCheck();
            }
        }

        private readonly RuntimeContent _runtimeContent;
        /// <summary>
        /// Holds the object whose property is checked. This block releases it when it is replaced
        /// or when the block is destroyed.
        /// </summary>
        private RuntimeContentObject _runtimeContentObject;
        /// <summary>
        /// Resolved from TargetProperty's Id on _runtimeContentObject. It is null when either of
        /// them is missing or when the Id is unknown.
        /// </summary>
        private RuntimeProperty _targetProperty;
    }
}
