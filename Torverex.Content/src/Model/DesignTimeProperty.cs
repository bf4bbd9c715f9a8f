using System;
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    /// <summary>
    /// A property of a <see cref="DesignTimeContentObject"/>, as edited and stored in a show.
    /// </summary>
    public abstract class DesignTimeProperty : IDisposable
    {
        private readonly DesignTimeContentObject ownerObject;
        private readonly ContentObjectPropertyDescriptor description;
        private bool isHidden;

        /// <summary>
        /// Creates a property of the given object, described by the given descriptor.
        /// </summary>
        protected DesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor description)
        {
            this.ownerObject = owner;
            this.description = description;
        }

        /// <summary>Gets the content object this property belongs to.</summary>
        public DesignTimeContentObject OwnerObject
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

        /// <summary>
        /// Gets or sets whether the property is hidden from editors; a change is reported through
        /// the owning content.
        /// </summary>
        public bool IsHidden
        {
            get { return isHidden; }
            set
            {
                if (isHidden != value)
                {
                    isHidden = value;
                    ownerObject?.Owner?.RaisePropertyHiddenChanged(this);
                }
            }
        }

        /// <summary>Gets whether the value can be edited as text.</summary>
        public virtual bool CanEditText
        {
            get { return true; }
        }

        /// <summary>Gets the current value, untyped.</summary>
        public abstract object GetValue();

        /// <summary>Sets the value; the value must be of the property's design-time value type.</summary>
        public abstract void SetValue(object value);

        /// <summary>Gets the text form of the value, or null when there is none.</summary>
        public abstract string GetTextValue();

        /// <summary>Sets the value from its text form; false when the text does not parse.</summary>
        public abstract bool TryParse(string textValue);

        /// <summary>
        /// Writes the value to its stored form. The default writes the text form to Value.
        /// </summary>
        public virtual bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            target.Value = GetTextValue();
            return true;
        }

        /// <summary>
        /// Reads the value from its stored form. When needsValueResolve is true,
        /// <see cref="ResolveValueString"/> must be called once all objects are loaded.
        /// </summary>
        public virtual bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = false;
            return TryParse(source.Value);
        }

        /// <summary>
        /// Second load phase for values that refer to other objects.
        /// </summary>
        public virtual bool ResolveValueString()
        {
            return true;
        }

        /// <summary>Releases what the property holds; called when its object is disposed.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }

        public override string ToString()
        {
            return description + "=" + GetTextValue();
        }
    }

    /// <summary>
    /// A design-time property with a value of type <typeparamref name="TValueType"/>.
    /// </summary>
    public abstract class DesignTimeProperty<TValueType> : DesignTimeProperty
    {
        private TValueType value;

        protected DesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor description, TValueType initialValue)
            : base(owner, description)
        {
            this.value = initialValue;
        }

        /// <summary>
        /// Gets or sets the value. Setting a different value reports the change to the owning
        /// content (PropertyChanging before, PropertyChanged after) and marks the content dirty.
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

                var content = OwnerObject?.Owner;
                if (content != null && OwnerObject.IsTracked)
                {
                    content.RemoveTrackedProperty(this);
                    this.value = value;
                    content.AddTrackedProperty(this);
                    content.IsDirty = true;
                }
                else
                {
                    this.value = value;
                }

                OwnerObject?.OnPropertyValueChanged(this);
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
        /// Uses the design-time text form of the property type.
        /// </summary>
        public override string GetTextValue()
        {
            var type = Description.Type as IDesignTimePropertyType<TValueType>;
            if (type != null)
            {
                return type.GetTextValueForDesignTime(Value);
            }

            var current = Value;
            return current == null ? null : current.ToString();
        }

        /// <summary>
        /// Parses with the design-time text form of the property type; the value stays unchanged
        /// when parsing fails.
        /// </summary>
        public override bool TryParse(string textValue)
        {
            var type = Description.Type as IDesignTimePropertyType<TValueType>;
            if (type == null)
            {
                return false;
            }

            TValueType parsed;
            if (type.ParseTextValueForDesignTime(textValue, Value, out parsed))
            {
                Value = parsed;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Event data naming a changed design-time property.
    /// </summary>
    public sealed class DesignTimePropertyEventArgs : EventArgs
    {
        public DesignTimePropertyEventArgs(DesignTimeProperty property)
        {
            Property = property;
        }

        /// <summary>Gets the property concerned.</summary>
        public DesignTimeProperty Property { get; }
    }
}
