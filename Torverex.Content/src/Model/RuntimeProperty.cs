using System;
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    /// <summary>
    /// A property of a <see cref="RuntimeContentObject"/>, as the engine reads and writes it
    /// while a show runs.
    /// </summary>
    public abstract class RuntimeProperty
    {
        private readonly RuntimeContentObject ownerObject;
        private readonly ContentObjectPropertyDescriptor description;

        protected RuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor description)
        {
            this.ownerObject = owner;
            this.description = description;
        }

        /// <summary>Gets the content object this property belongs to.</summary>
        public RuntimeContentObject OwnerObject
        {
            get { return ownerObject; }
        }

        /// <summary>Gets the descriptor of this property.</summary>
        public ContentObjectPropertyDescriptor Description
        {
            get { return description; }
        }

        /// <summary>Gets the descriptor of this property.</summary>
        public ContentObjectPropertyDescriptor Descriptor
        {
            get { return description; }
        }

        /// <summary>Gets or sets the current value, untyped.</summary>
        public object Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>Gets the current value, untyped.</summary>
        public abstract object GetValue();

        /// <summary>Sets the value; the value must be of the property's runtime value type.</summary>
        public abstract void SetValue(object value);

        /// <summary>Gets the text form of the value, or null when there is none.</summary>
        public abstract string GetTextValue();

        /// <summary>Sets the value from its text form; false when the text does not parse.</summary>
        public abstract bool TryParse(string textValue);

        /// <summary>
        /// Copies the value of the matching design-time property into this property, in the way
        /// the property type defines.
        /// </summary>
        public void AssignDesignTimePropertyValue(RuntimeContent runtimeContent, DesignTimeProperty source, object securityToken)
        {
            description.Type.AssignDesignTimePropertyValueToRuntime(runtimeContent, source, this, securityToken);
        }

        /// <summary>
        /// Drops a reference to the given object held in this property's value.
        /// </summary>
        internal virtual void ClearReferencesTo(RuntimeContentObject o)
        {
        }

        /// <summary>
        /// Called when a runtime object this property refers to is released for good.
        /// </summary>
        internal virtual void ReleaseRuntimeObjectInstance(RuntimeContentObject runtimeObject)
        {
            ClearReferencesTo(runtimeObject);
        }

        public override string ToString()
        {
            return description + "=" + GetTextValue();
        }
    }

    /// <summary>
    /// A runtime property with a value of type <typeparamref name="TValueType"/>.
    /// </summary>
    public abstract class RuntimeProperty<TValueType> : RuntimeProperty
    {
        private TValueType value;

        protected RuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor description, TValueType initialValue)
            : base(owner, description)
        {
            this.value = initialValue;
        }

        /// <summary>
        /// Gets or sets the value. Setting a different value notifies the owning object and the
        /// runtime content.
        /// </summary>
        public new virtual TValueType Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                OwnerObject?.NotifyPropertyChanged(this);
            }
        }

        public override object GetValue()
        {
            return Value;
        }

        public override void SetValue(object value)
        {
            Value = (TValueType)value;
        }

        /// <summary>
        /// Sets the value on behalf of the owning object; used for properties that only the owner
        /// may write.
        /// </summary>
        public void SetValueFromOwner(object securityToken, TValueType value)
        {
            Value = value;
        }

        /// <summary>
        /// Uses the runtime text form of the property type.
        /// </summary>
        public override string GetTextValue()
        {
            var type = Description.Type as IRuntimePropertyType<TValueType>;
            if (type != null)
            {
                return type.GetTextValueForRuntime(value);
            }

            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Parses with the runtime text form of the property type; the value stays unchanged when
        /// parsing fails.
        /// </summary>
        public override bool TryParse(string textValue)
        {
            var type = Description.Type as IRuntimePropertyType<TValueType>;
            if (type == null)
            {
                return false;
            }

            TValueType parsed;
            if (type.ParseTextValueForRuntime(textValue, value, out parsed))
            {
                Value = parsed;
                return true;
            }

            return false;
        }
    }
}
