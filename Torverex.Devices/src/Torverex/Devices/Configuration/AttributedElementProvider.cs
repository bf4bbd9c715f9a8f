using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Data.Serialization;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.Devices.Configuration
{
	/// <summary>
	/// Base class for concrete attribute accessors of an attributed element.
	/// </summary>
	/// See <see cref="AttributedElement" /> and <see cref="AttributeDescriptor{TValueType}" />.
	/// <typeparam name="TValueType">The type of the attribute value.</typeparam>
	public abstract class AttributeAccessor<TValueType> : AttributeAccessorBase
	{
		/// <summary>
		/// The serializer for the attribute values.
		/// </summary>
		private readonly IValueTypeSerializer<TValueType> _valueSerializer;

		/// <summary>
		/// The actual attribute value.
		/// </summary>
		protected TValueType _value;

        /// <summary>
        /// The descriptor of this attribute.
        /// </summary>
        private readonly AttributeDescriptor<TValueType> _attributeDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeAccessor&lt;TValueType&gt;"/> class.
        /// </summary>
        /// <param name="owner">The element this attribute belongs to.</param>
        /// <param name="descriptor">The descriptor.</param>
        protected AttributeAccessor(AttributedElement owner, AttributeDescriptor<TValueType> descriptor)
            : base(owner, descriptor)
        {
            // The descriptor is kept twice, once typed here and once untyped in the base, so the
            // typed Descriptor property needs no cast.
            _attributeDescriptor = descriptor;
            _valueSerializer = descriptor.ValueSerializer;
            // The accessor starts with the descriptor's initial value, and no change events fire
            // here because the field is set directly.
            _value = descriptor.InitialValue;
        }

		/// <summary>
		/// Gets the descriptor for this attribute.
		/// </summary>
		public new AttributeDescriptor<TValueType> Descriptor
		{
			get { return _attributeDescriptor; }
		}

		/// <summary>
		///     Gets or sets the attribute value
		/// </summary>
		/// <value>The value.</value>
		public virtual TValueType Value
		{
			get => _value;
			set
			{
				// Events fire only on a real change, so setting an equal value is silent; use
				// SetValueForceUpdate to notify anyway. Equals is the static object overload, so
				// two nulls count as equal.
				if (!Equals(_value, value))
				{
					// Changing fires while the old value is still stored, so listeners can read it
					// before the switch.
					FireChanging();
					_value = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Gets a textual representation of the attribute value.
		/// </summary>
		/// <value>
		/// The string representing the value.
		/// </value>
		public override string TextValue
		{
			get
			{
				// Without a serializer the text falls back to ToString, and a null value gives
				// null rather than an empty string.
				return _valueSerializer != null
					? _valueSerializer.GetTextValue(Value)
					: Value?.ToString();
			}
		}

		/// <summary>
		/// Tries to set the attributes value from a string. Returns whether the attribute value could be set
		/// based on the contents of the string.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool TryParse(string value)
		{
			// Without a serializer nothing can be parsed, so the value stays as it is and the
			// result is false.
			if (_valueSerializer == null)
			{
				return false;
			}

			// The initial value is passed to the serializer together with the text; the value
			// changes only if parsing succeeds.
			var success = Descriptor.ValueSerializer.ParseTextValue(value, true, Descriptor.InitialValue, out TValueType result);
			if (success)
			{
				// This goes through the Value setter, so a parsed value equal to the current one
				// fires no events.
				Value = result;
			}

			return success;
		}

		/// <summary>
		/// Resets the value.
		/// </summary>
		public sealed override void ResetValue()
		{
			// Reset uses the normal setter, so no events fire if the value already equals the
			// initial value.
			Value = Descriptor.InitialValue;
		}

        /// <summary>
        /// Gets the value.
        /// </summary>
        public sealed override object GetValue()
        {
            // This returns the stored field directly, bypassing any override of Value.
            return _value;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public override void SetValue(object value)
        {
            // The cast throws InvalidCastException when the object is not a TValueType. A null
            // throws NullReferenceException when TValueType is a value type.
            Value = (TValueType) value;
        }

        /// <summary>
        /// Replaces the current <see cref="Value" /> with <paramref name="value" /> and fires the
        /// change events even if the current value is already equal to <paramref name="value" />.
        /// </summary>
        /// <param name="value">The new value.</param>
        public override void SetValueForceUpdate(object value)
        {
            // This fires the same Changing and Changed pair as the setter, but without the
            // equality check.
            FireChanging();
            // The field is written directly, so any override of the Value setter is bypassed.
            _value = (TValueType) value;
            FireChanged();
        }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <returns>The value type.</returns>
        public sealed override Type GetValueType()
        {
            return typeof(TValueType);
        }
    }

    /// <summary>
    /// Base class for concrete attribute accessors of an attributed element.
    /// </summary>
    /// See <see cref="AttributedElement" /> and <see cref="AttributeDescriptorBase" />.
    public abstract class AttributeAccessorBase : SystemModelElement
    {
        /// <summary>
        /// The attributed element this attribute accessor refers to.
        /// </summary>
        private readonly AttributedElement _owner;

        /// <summary>
        /// The attribute descriptor.
        /// </summary>
        private readonly AttributeDescriptorBase _descriptor;

        /// <summary>
        /// Gets a textual representation of the attribute value.
        /// </summary>
        /// <value>The text value.</value>
        public abstract string TextValue { get; }

        /// <summary>
        /// Tries to set the attributes value from a string. Returns whether the attribute value could be set
        /// based on the contents of the string.
        /// </summary>
        /// <param name="value">The string to try Parse.</param>
        /// <returns><c>true</c> if value could be parsed</returns>
        public abstract bool TryParse(string value);

        public abstract Type GetValueType();

        public abstract object GetValue();

        public abstract void SetValue(object value);

        // allows the raw stored data of the attributed element to be replaced

        public abstract void SetValueForceUpdate(object value);

        /// <summary>
        /// The owner must not be null because its Model is read while the base is constructed.
        /// </summary>
        protected AttributeAccessorBase(AttributedElement owner, AttributeDescriptorBase descriptor)
            : base(owner.Model)
        {
            _owner = owner;
            _descriptor = descriptor;
        }

        /// <summary>
        /// Gets the attributed element the attribute belongs to.
        /// </summary>
        public AttributedElement Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Gets the descriptor of this attribute.
        /// </summary>
        public AttributeDescriptorBase Descriptor
        {
            get { return _descriptor; }
        }

        /// <summary>
        /// Resets the value.
        /// </summary>
        public virtual void ResetValue() { }

        /// <summary>
        ///     Call this method in the 'set' accessor of any property that is backed by this
        ///     attribute. This will fire all necessary events.
        /// </summary>
        protected void FireChanged()
        {
            // When the element has no model, no change notification is sent.
            Model?.H(this);
        }

        /// <summary>
        ///     Call this method in the 'set' accessor of any property that is backed by this
        ///     attribute before changing the underlying value. This will fire all necessary events.
        /// </summary>
        protected void FireChanging()
        {
            // This must run before the value is written; FireChanged must run after it.
            Model?.E(this);
        }
    }

    /// <summary>
    /// Base class for all elements in the control hierarchy that consist of a collection
    /// of attributes.
    /// </summary>
    /// <remarks>
    /// Each attribute element has a set of attributes defined by its type. The list of
    /// attributes cannot be modified but the attribute values can change. An atribute accessor
    /// provides the access to the attribute value.
    /// </remarks>
    public abstract class AttributedElement : SystemModelElement, IAttributedElement
    {
        /// <summary>
        /// The ID attribute descriptor used by all derived classes.
        /// </summary>
        public static readonly GuidAttributeDescriptor IDAttributeDescriptor = new GuidAttributeDescriptor(A.KAE.H(69442), "",
            Guid.Empty);

        /// <summary>
        /// Defines the type of this.
        /// </summary>
        private readonly IAttributedElementType _type;

        /// <summary>
        /// The collection of attributes.
        /// </summary>
        private readonly ReadOnlyCollection<AttributeAccessorBase> _attributes;

        /// <summary>
        /// The attribute accessors.
        /// </summary>
        private readonly List<AttributeAccessorBase> _attributeList = new List<AttributeAccessorBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributedElement"/> class.
        /// </summary>
        /// <param name="model">The system model the element belongs to.</param>
        /// <param name="type">The type of the element.</param>
        /// <param name="id">The identifier of this configuration element.</param>
        /// <param name="additionalAttributes">Additional attributes that are not defined in the <paramref name="type"/>.</param>
        protected AttributedElement(SystemModel model, IAttributedElementType type, Guid id,
            IEnumerable<AttributeDescriptorBase> additionalAttributes = null) : base(model)
        {
            // The type must be set before CreateAttributes, because the Type property is read
            // there.
            _type = type;
            // Type attributes come first and additional attributes follow, so lookups by
            // descriptor or identifier return the first match in that order.
            CreateAttributes(Type.Attributes);
            CreateAttributes(additionalAttributes);
            // The list is wrapped once here; no attributes are added after construction.
            _attributes = _attributeList.AsReadOnly();
            // An empty Guid leaves the ID at the descriptor's initial value, Guid.Empty. If the
            // type has no ID attribute, any other id makes SetAttributeValue throw.
            if (id != Guid.Empty)
            {
                SetAttributeValue(IDAttributeDescriptor, id);
            }
        }

        /// <summary>
        /// Gets the type of this element.
        /// </summary>
        public IAttributedElementType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets a collection of all attributes of this element.
        /// </summary>
        public ReadOnlyCollection<AttributeAccessorBase> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Gets or sets the name of the element.
        /// </summary>
        public string Name
        {
            // This throws ArgumentException when the type's name descriptor is not among the
            // element's attributes.
            get { return GetAttributeValue(Type.NameAttributeDescriptor); }
            // Names pass through SetAttributeValue, which cuts them to the name descriptor's
            // MaxLength.
            set { SetAttributeValue(Type.NameAttributeDescriptor, value); }
        }

        public AttributeDescriptor<string> NameAttributeDescriptor
        {
            get { return Type.NameAttributeDescriptor; }
        }

        /// <summary>
        /// Gets the identifier of the element.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid ID
        {
            get
            {
                return GetAttributeValue(IDAttributeDescriptor);
            }
        }

        /// <summary>
        /// Finds the attribute that has a specific name.
        /// </summary>
        public AttributeAccessorBase FindAttribute(string identifier)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                // Identifiers are compared by ordinal string equality. If the same identifier
                // appears more than once, the first match wins.
                if (attrib.Descriptor.Identifier == identifier)
                {
                    return attrib;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the attribute that is attached to the specified element descriptor.
        /// </summary>
        public AttributeAccessorBase GetAttribute(AttributeDescriptorBase descriptor)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                // Descriptors are matched by reference. An equal but separate descriptor instance
                // is never found.
                if (attrib.Descriptor == descriptor)
                {
                    return attrib;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the attribute that is attached to the specified element descriptor.
        /// </summary>
        public RangeAttributeAccessor<TValueType> GetAttribute<TValueType>(RangeAttributeDescriptor<TValueType> descriptor)
            where TValueType : IComparable<TValueType>
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                if (attrib.Descriptor == descriptor)
                {
                    // The cast throws if the matching accessor is not a RangeAttributeAccessor of
                    // this type.
                    return (RangeAttributeAccessor<TValueType>)attrib;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the attribute that is attached to the specified element descriptor.
        /// </summary>
        public AttributeAccessor<TValueType> GetAttribute<TValueType>(AttributeDescriptor<TValueType> descriptor)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                if (attrib.Descriptor == descriptor)
                {
                    return (AttributeAccessor<TValueType>)attrib;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the specified attribute of this control element.
        /// </summary>
        public TValueType GetAttributeValue<TValueType>(AttributeDescriptor<TValueType> descriptor)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                if (attrib.Descriptor == descriptor)
                {
                    // The cast throws if the accessor's value type differs from TValueType.
                    return ((AttributeAccessor<TValueType>)attrib).Value;
                }
            }

            // A descriptor that is missing from the element is an error here, not a default.
            throw new ArgumentException(string.Format(A.QIA.AttributedElement_MissingAttributeMsg, Type.Name, descriptor.Identifier), A.KAE.H(69421));
        }

        /// <summary>
        /// Gets the value of the specified attribute of this control element.
        /// If the attribute does not exist the default value of the attribute descriptor is returned.
        /// </summary>
        public TValueType GetAttributeValueOrDefault<TValueType>(AttributeDescriptor<TValueType> descriptor)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                if (attrib.Descriptor == descriptor)
                {
                    return ((AttributeAccessor<TValueType>)attrib).Value;
                }
            }
            // A missing attribute gives the descriptor's initial value, not default(TValueType).
            return descriptor.InitialValue;
        }

        /// <summary>
        /// Gets the value of the specified attribute of this control element.
        /// </summary>
        public bool TryGetAttributeValue<TValueType>(AttributeDescriptor<TValueType> descriptor,
            out TValueType attributeValue)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                if (attrib.Descriptor == descriptor)
                {
                    attributeValue = ((AttributeAccessor<TValueType>)attrib).Value;
                    return true;
                }
            }

            // On a miss the out value is default(TValueType), not the descriptor's initial value.
            attributeValue = default(TValueType);
            return false;
        }

        /// <summary>
        /// Sets the value of a specified attribute of this control element.
        /// </summary>
        public void SetAttributeValue<TValueType>(AttributeDescriptor<TValueType> descriptor, TValueType value)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attributeAccessor = _attributeList[i];
                if (attributeAccessor.Descriptor == descriptor)
                {
                    // If the accessor's value type does not match, the loop goes on and the method
                    // finally throws.
                    var attrib = attributeAccessor as AttributeAccessor<TValueType>;
                    if (attrib != null)
                    {
                        // The Name attribute is truncated to the maximum length of the name descriptor.
                        if ((object)attrib.Descriptor == Type.NameAttributeDescriptor)
                        {
                            var attribAsString = attributeAccessor as AttributeAccessor<string>;
                            if (attribAsString != null)
                            {
                                string stringVal = value as string;
                                int? nameLength = stringVal?.Length;
                                // A null name has a null length. The comparison with it is false,
                                // so a null with a MaxLength set falls through to the else branch,
                                // where it is stored as null.
                                if (Type.NameAttributeDescriptor.MaxLength == null || nameLength <= Type.NameAttributeDescriptor.MaxLength)
                                {
                                    attrib.Value = value;
                                }
                                else
                                {
                                    // Example: with MaxLength 32, a name of 40 characters keeps
                                    // its first 32 characters.
                                    attribAsString.Value = stringVal?.Substring(0, (int) Type.NameAttributeDescriptor.MaxLength);
                                }

                                return;
                            }
                        }


                        attrib.Value = value;
                        return;
                    }
                }
            }

            // An unknown descriptor, or a matched descriptor with a different value type, ends
            // here.
            throw new ArgumentException(string.Format(A.QIA.AttributedElement_MissingAttributeMsg, Type.Name,
                descriptor.Identifier), A.KAE.H(69421));
        }

        /// <summary>
        /// Resets the value of a specified attribute of this control element to
        /// the initial value.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public void ResetAttributeValue(AttributeDescriptorBase descriptor)
        {
            for (int i = 0; i < _attributeList.Count; ++i)
            {
                AttributeAccessorBase attrib = _attributeList[i];
                if (attrib.Descriptor == descriptor)
                {
                    attrib.ResetValue();
                    return;
                }
            }

            // An unknown descriptor throws instead of being ignored.
            throw new ArgumentException(string.Format(A.QIA.AttributedElement_MissingAttributeMsg, Type.Name,
                descriptor.Identifier), A.KAE.H(69421));
        }

        /// <summary>
        /// Creates the attributes.
        /// </summary>
        /// <param name="additionalAttributes">The additional attributes.</param>
        private void CreateAttributes(IEnumerable<AttributeDescriptorBase> additionalAttributes)
        {
            if (additionalAttributes != null)
            {
                foreach (AttributeDescriptorBase attrib in additionalAttributes)
                {
                    // Every element gets its own accessor instance, while descriptors are shared
                    // between elements.
                    _attributeList.Add(attrib.CreateAttribute(this));
                }
            }
        }
    }

    /// <summary>
    /// The base class for all type objects that define general properties of attribute
    /// elements.
    /// </summary>
    /// <remarks>
    /// Type objects define similar informations as classes in conventional object oriented
    /// languages. Type objects could be shared by multiple control elements.
    /// </remarks>
    public abstract class AttributedElementType : IAttributedElementType
    {
        /// <summary>
        /// The type name.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The collection of all attribute descriptors.
        /// </summary>
        private readonly ReadOnlyCollection<AttributeDescriptorBase> _attributes;

        /// <summary>
        /// The name attribute descriptor.
        /// </summary>
        private readonly StringAttributeDescriptor _nameAttributeDescriptor;

        /// <summary>
        /// All attribute descriptors including the name and the ID descriptor.
        /// </summary>
        private readonly List<AttributeDescriptorBase> _attributeList = new List<AttributeDescriptorBase>();

        /// <summary>
        /// The default name attribute descriptor.
        /// </summary>
        public static StringAttributeDescriptor DefaultNameAttributeDescriptor = new StringAttributeDescriptor(A.KAE.H(13078), A.DIA.H,
                string.Empty, null);

        /// <summary>
        /// The names are truncated at 32 chars
        /// </summary>
        public static StringAttributeDescriptor LegacyNameAttributeDescriptor = new StringAttributeDescriptor(A.KAE.H(13078), A.DIA.H,
            string.Empty, 32);

        /// <summary>
        /// This has the same identifier and limit as the legacy descriptor, but it is a separate
        /// instance. Because elements match descriptors by reference, the two cannot stand in for
        /// each other.
        /// </summary>
        public static StringAttributeDescriptor SymplNameAttributeDescriptor = new StringAttributeDescriptor(A.KAE.H(13078), A.DIA.H,
            string.Empty, 32);
        
        /// <summary>
        /// This name descriptor allows names of up to 64 characters.
        /// </summary>
        public static StringAttributeDescriptor SympholightNameAttributeDescriptor = new StringAttributeDescriptor(A.KAE.H(13078), A.DIA.H,
            string.Empty, 64);


        /// <summary>
        /// Initializes a new instance of the <see cref="AttributedElementType"/> class.
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="attributes">The list of attributes.</param>
        /// <param name="nameAttributeDescriptor">The name attribute descriptor. If <c>null</c>, the default descriptor is used (optional).</param>
        /// <param name="needsDefaultAttributes">if set to <c>true</c> special name and id attributes are add implicitly unless they are already contained in the attributes list.</param>
        protected AttributedElementType(string name, IEnumerable<AttributeDescriptorBase> attributes,
            StringAttributeDescriptor nameAttributeDescriptor = null, bool needsDefaultAttributes = false)
        {
            _name = name;
            // A null argument selects the default descriptor, which has no length limit.
            _nameAttributeDescriptor = nameAttributeDescriptor ?? DefaultNameAttributeDescriptor;
            if (needsDefaultAttributes)
            {
                // The name and ID descriptors are put in front of the given ones. Nothing checks
                // whether the list already contains them, so duplicates can occur.
                _attributeList.AddRange(AddDefaultAttributes(attributes));
            }
            else if (attributes != null)
            {
                _attributeList.AddRange(attributes);
            }

            // The read-only wrapper shows the same list, which is not changed after construction.
            _attributes = _attributeList.AsReadOnly();
        }

        /// <summary>
        /// Gets the name of this type.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets a collection of all attribute descriptors that define the attributed
        /// control elements of this type.
        /// </summary>
        public ReadOnlyCollection<AttributeDescriptorBase> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Gets the name attribute descriptor.
        /// </summary>
        public StringAttributeDescriptor NameAttributeDescriptor
        {
            get { return _nameAttributeDescriptor; }
        }

        // adds additional implicit attributes if needs implicit attributes is set to true in the ctor
        private IEnumerable<AttributeDescriptorBase> AddDefaultAttributes(IEnumerable<AttributeDescriptorBase> attributes)
        {
            // The name descriptor goes first and the ID descriptor second, ahead of the caller's
            // attributes.
            List<AttributeDescriptorBase> list = new List<AttributeDescriptorBase> { NameAttributeDescriptor, AttributedElement.IDAttributeDescriptor };
            if (attributes != null)
            {
                list.AddRange(attributes);
            }

            return list;
        }
    }

	/// <summary>
	/// Base class for metadata defining an attribute of an attributed element.
	/// </summary>
	/// <typeparam name="TValueType">The type of the attribute value.</typeparam>
	public abstract class AttributeDescriptor<TValueType> : AttributeDescriptorBase
	{
		/// <summary>
		/// The default initial value of the attribute.
		/// </summary>
		private readonly TValueType _initialValue;

		/// <summary>
		/// The serializer for the attribute value.
		/// </summary>
		private readonly Torverex.Base.Data.Serialization.IValueTypeSerializer<TValueType> _valueSerializer;

		/// <summary>
		/// Initializes a new instance of the <see cref="AttributeDescriptor&lt;TValueType&gt;"/> class.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="description">The description.</param>
		/// <param name="initialValue">The initial value.</param>
		/// <param name="valueSerializer">The value serializer.</param>
		protected AttributeDescriptor(string identifier, string description, TValueType initialValue,
			Torverex.Base.Data.Serialization.IValueTypeSerializer<TValueType> valueSerializer)
				: base(identifier, description)
		{
			_initialValue = initialValue;
			_valueSerializer = valueSerializer;
		}

		/// <summary>
		/// Gets the default initial value of the attribute.
		/// </summary>
		public TValueType InitialValue
		{
			get { return _initialValue; }
		}

		/// <summary>
		/// Gets the serializer for the attribute value.
		/// </summary>
		public Torverex.Base.Data.Serialization.IValueTypeSerializer<TValueType> ValueSerializer
		{
			get { return _valueSerializer; }
		}
	}

	/// <summary>
	/// Base class for the metadata that describes a single attribute of an attributed
	/// element.
	/// </summary>
	public abstract class AttributeDescriptorBase
	{
		/// <summary>
		/// The unique identifier of the attribute.
		/// </summary>
		private readonly string _identifier;

		/// <summary>
		/// The descriptive text for the attribute.
		/// </summary>
		private readonly string _description;

        /// <summary>
        /// Creates a new instance of the observable attribute class that belongs
        /// to the attribute for a given attributed element.
        /// </summary>
        /// <returns>The attribute accessor.</returns>
        public abstract AttributeAccessorBase CreateAttribute(AttributedElement owner);

		/// <summary>
        /// Initializes a new instance of the <see cref="AttributeDescriptorBase"/> class.
        /// </summary>
        /// <param name="identifier">The unique identifier of the attribute.</param>
        /// <param name="description">The description text of the attribute.</param>
        protected AttributeDescriptorBase(string identifier, string description)
        {
            _identifier = identifier;
            _description = description;
        }

		/// <summary>
        /// Gets the unique identifier of the attribute.
        /// </summary>
        public string Identifier
        {
            get { return _identifier; }
        }

		/// <summary>
        /// Gets the descriptive text for the attribute.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }
    }
}
