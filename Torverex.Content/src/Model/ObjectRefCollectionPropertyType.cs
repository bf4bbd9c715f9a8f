/*
 * Defines a property type whose values are lists of references to content objects. At design time
 * the value is a CollectionPropertyValue of DesignTimeContentObject, and at runtime it is an IList
 * of RuntimeContentObject. The text form joins each element's ID or Identifier with commas, and
 * parsing text always fails and returns the fallback. Runtime lists are built by passing each
 * design-time element through EnforceInstance, giving the array to the runtime property, and then
 * calling SafeRelease on each element.
 */
using System.Linq;
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Collection property that stores references to content objects.
    /// </summary>
    public sealed class ObjectRefCollectionPropertyType :
        ContentObjectPropertyType<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>>
    {
        /// <summary>
        /// Set once in the constructor and returned as-is by ContentClass.
        /// </summary>
        private readonly ContentClass _contentClass;

        public ObjectRefCollectionPropertyType(string name, ContentClass contentClass)
            : base(name)
        {
            _contentClass = contentClass;
        }

        /// <summary>
        /// Specifies which content class of content objects is accepted by this property type and its instances.
        /// </summary>
        public ContentClass ContentClass
        {
            get { return _contentClass; }
        }

        /// <summary>
        /// The text form names the referenced object by its id.
        /// </summary>
        public override string GetTextValueForDesignTime(CollectionPropertyValue<DesignTimeContentObject> value)
        {
            // Example: elements with IDs 3, null and 7 give "3,,7". An empty collection gives an
            // empty string, and a null value gives null.
            return value == null ? null : string.Join(",", value.Elements.Select(e => e == null ? string.Empty : e.ID.ToString()));
        }

        /// <summary>
        /// References cannot be resolved from text without the content, so parsing always fails.
        /// </summary>
        public override bool ParseTextValueForDesignTime(string textValue, CollectionPropertyValue<DesignTimeContentObject> fallbackValue, out CollectionPropertyValue<DesignTimeContentObject> value)
        {
            // The out value must be assigned, so the fallback is returned unchanged and false
            // reports the failure.
            value = fallbackValue;
            return false;
        }

        /// <summary>
        /// The text form names the referenced object by its identifier.
        /// </summary>
        public override string GetTextValueForRuntime(IList<RuntimeContentObject> value)
        {
            // A null element becomes an empty entry, so each position still matches its index in
            // the list.
            return value == null ? null : string.Join(",", value.Select(e => e == null ? string.Empty : e.Identifier));
        }

        /// <summary>
        /// Behaves like the design-time parse: the fallback is kept and false is returned.
        /// </summary>
        public override bool ParseTextValueForRuntime(string textValue, IList<RuntimeContentObject> fallbackValue, out IList<RuntimeContentObject> value)
        {
            value = fallbackValue;
            return false;
        }

        protected override DesignTimeProperty<CollectionPropertyValue<DesignTimeContentObject>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>> description)
        {
            return new ObjectRefCollectionDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<IList<RuntimeContentObject>> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>> description)
        {
            // The descriptor's initial value is converted through the owner's Owner content, so
            // each runtime slot matches the design-time element at the same index.
            var initVal = description.InitialValue;
            if (initVal != null)
            {
                var dtObjects = initVal.Elements;
                var rtObjects = new RuntimeContentObject[dtObjects.Count];
                for (int i = 0; i < dtObjects.Count; i++)
                {
                    rtObjects[i] = owner.Owner.EnforceInstance(dtObjects[i]);
                }
                var rt = new ObjectRefCollectionRuntimeProperty(owner, description, rtObjects);
                for (int i = 0; i < rtObjects.Length; i++)
                {
                    // Each element is released only after the runtime property has been built from
                    // the array.
                    RuntimeContentObject.SafeRelease(rtObjects[i]);
                }
                return rt;
            }
            else
            {
                // A null initial value gives a property holding a null list, not an empty one.
                return new ObjectRefCollectionRuntimeProperty(owner, description, null);
            }
        }

        protected override void AssignDesignTimePropertyValueToRuntime(RuntimeContent runtimeContent, CollectionPropertyValue<DesignTimeContentObject> designTimeValue, RuntimeProperty<IList<RuntimeContentObject>> target, object securityToken)
        {
            // A null design-time value sets the target to null instead of an empty list.
            if (designTimeValue == null)
            {
                target.SetValueFromOwner(securityToken, null);
                return;
            }
            var dtObjects = designTimeValue.Elements;
            var rtObjects = new RuntimeContentObject[dtObjects.Count];
            for (int i = 0; i < dtObjects.Count; i++)
            {
                // This uses the runtimeContent argument, not the target's owner, to map each
                // design-time object to its runtime instance.
                rtObjects[i] = runtimeContent.EnforceInstance(dtObjects[i]);
            }
            // The security token is passed through unchanged. The local references are released
            // only after the target holds the array.
            target.SetValueFromOwner(securityToken, rtObjects);
            for (int i = 0; i < rtObjects.Length; i++)
            {
                RuntimeContentObject.SafeRelease(rtObjects[i]);
            }
        }
    }
}
