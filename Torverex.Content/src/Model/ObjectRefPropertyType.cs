using System.Linq;

namespace Torverex.Content.Model
{
    /// <summary>Implementation of an object reference property.</summary>
    /// <remarks>
    /// This class is sealed to prevent subclassing in applications.
    /// If subclassing is required, define extension interfaces which are implemented by this class.
    /// </remarks>
    public sealed class ObjectRefPropertyType : ContentObjectPropertyType<DesignTimeContentObject, RuntimeContentObject>
    {
        private readonly ContentClass _contentClass;

        public ObjectRefPropertyType(string name, ContentClass contentClass)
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
        public override string GetTextValueForDesignTime(DesignTimeContentObject value)
        {
            return value == null ? null : value.ID.ToString();
        }

        /// <summary>
        /// References cannot be resolved from text without the content, so parsing always fails.
        /// </summary>
        public override bool ParseTextValueForDesignTime(string textValue, DesignTimeContentObject fallbackValue, out DesignTimeContentObject value)
        {
            value = fallbackValue;
            return false;
        }

        /// <summary>
        /// The text form names the referenced object by its identifier.
        /// </summary>
        public override string GetTextValueForRuntime(RuntimeContentObject value)
        {
            return value == null ? null : value.Identifier;
        }

        public override bool ParseTextValueForRuntime(string textValue, RuntimeContentObject fallbackValue, out RuntimeContentObject value)
        {
            value = fallbackValue;
            return false;
        }

        protected override DesignTimeProperty<DesignTimeContentObject> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject> description)
        {
            return new ObjectRefDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<RuntimeContentObject> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject> description)
        {
            // A non-null initial value is resolved through the content that owns the owner object.
            // A null one gives a property with no reference.
            var initVal = description.InitialValue;
            if (initVal != null)
            {
                var val = owner.Owner.EnforceInstance(initVal);
                var rt = new ObjectRefRuntimeProperty(owner, description, val);
                // Releases the reference from EnforceInstance only after the property has received
                // it, so the object stays held during the hand-over.
                RuntimeContentObject.SafeRelease(val);
                return rt;
            }
            else
            {
                return new ObjectRefRuntimeProperty(owner, description, null);
            }
        }

        protected override void AssignDesignTimePropertyValueToRuntime(RuntimeContent runtimeContent, DesignTimeContentObject designTimeValue, RuntimeProperty<RuntimeContentObject> target, object securityToken)
        {
            // A null design-time value is passed on as null, so the target holds no object.
            if (designTimeValue == null)
            {
                target.SetValueFromOwner(securityToken, null);
                return;
            }
            var val = runtimeContent.EnforceInstance(designTimeValue);
            target.SetValueFromOwner(securityToken, val);
            // Same order as above: assign first, then release this method's reference.
            RuntimeContentObject.SafeRelease(val);
        }
    }
}
