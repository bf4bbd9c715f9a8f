using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using System.Collections.ObjectModel;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Attributes
{
    /// <summary>
    /// Base class for all elements that have attributes.
    /// </summary>
    public abstract class AttributedElement : SystemModelElement, IAttributedElement
    {
        /// <summary>
        /// One static instance shared by every element. Lookups compare descriptors by reference,
        /// so callers must pass this exact object to read or set ID.
        /// </summary>
        public static readonly GuidAttributeDescriptor IDAttributeDescriptor = new GuidAttributeDescriptor("ID", String.Empty, Guid.Empty);

        private readonly List<IAttributeAccessorBase> attributes;
        private readonly ReadOnlyCollection<IAttributeAccessorBase> readOnlyAttributes;
        private readonly IAttributedElementType type;

        /// <summary>
        /// Initializes a new <see cref="AttributedElement"/> instance.
        /// </summary>
        /// <param name="model">Model in which the element is defined.</param>
        /// <param name="type">Type of the element.</param>
        /// <param name="additionalAttributes">Additional attributes to add to the default attributes.
        /// Must not contain <see cref="IAttributeDescriptorBase"/>s that are already defined by the element.</param>
        protected AttributedElement(ISystemModel model, IAttributedElementType type, Guid id, IEnumerable<IAttributeDescriptorBase> additionalAttributes = null)
            : base(model)
        {
            // The list must exist before CreateAttributes runs, because each descriptor's accessor
            // is added to it in turn.
            this.attributes = new List<IAttributeAccessorBase>();
            this.type = type;

            // Type attributes come first, then the additional ones. Lookups return the first
            // match, so this order decides which accessor wins if a descriptor appears twice.
            this.CreateAttributes(Type.Attributes);
            this.CreateAttributes(additionalAttributes);

            // The read-only view wraps the live list, so it is built once after all accessors are
            // added.
            this.readOnlyAttributes = this.attributes.AsReadOnly();

            // An empty Guid leaves ID at its initial value. Setting it throws ArgumentException
            // unless the type or additional attributes include IDAttributeDescriptor.
            if (id != Guid.Empty)
            {
                this.SetAttributeValue(IDAttributeDescriptor, id);
            }
        }

        /// <summary>
        /// Gets the type of the attributed element.
        /// </summary>
        public IAttributedElementType Type { get { return this.type; } }

        /// <summary>
        /// Gets a list of all <see cref="IAttributeAccessorBase"/>s of the element.
        /// </summary>
        public ReadOnlyCollection<IAttributeAccessorBase> Attributes { get { return this.readOnlyAttributes; } }

        /// <summary>
        /// Gets or sets the name of the attributed element.
        /// </summary>
        public string Name
        {
            // Throws ArgumentException if the type's name descriptor has no accessor on this
            // element.
            get { return GetAttributeValue(Type.NameAttributeDescriptor); }
            set { SetAttributeValue(Type.NameAttributeDescriptor, value); }
        }

        public IAttributeDescriptor<string> NameAttributeDescriptor { get { return Type.NameAttributeDescriptor; } }

        public Guid ID
        {
            // Throws if IDAttributeDescriptor was not among the element's attributes.
            get { return GetAttributeValue(IDAttributeDescriptor); }
        }

        /// <summary>
        /// Gets an <see cref="IAttributeAccessorBase"/> based on its identifier.
        /// </summary>
        /// <param name="identifier">Identifier of the attribute to get.</param>
        /// <returns>The <see cref="IAttributeAccessorBase"/> with the requested identifier or NULL if it could not be found.</returns>
        public IAttributeAccessorBase FindAttribute(string identifier)
        {
            // Matches the identifier string exactly and case-sensitively, and returns the first
            // hit. A linear scan is fine for short attribute lists.
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor.Identifier == identifier)
                {
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an <see cref="IAttributeAccessorBase"/> based on its <see cref="IAttributeDescriptorBase"/>.
        /// </summary>
        /// <param name="descriptor">Attribute descriptor of the attribute to get.</param>
        /// <returns>The <see cref="IAttributeAccessorBase"/> with the requested descriptor or NULL if it could not be found.</returns>
        public IAttributeAccessorBase GetAttribute(IAttributeDescriptorBase descriptor)
        {
            // Compares by reference. An equal but separate descriptor instance is not found.
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an <see cref="IRangeAttributeAccessor{TValueType}"/> based on its <see cref="IRangeAttributeDescriptor{TValueType}"/>.
        /// </summary>
        /// <typeparam name="TValueType">Data type of the attribute's value.</typeparam>
        /// <param name="descriptor">Attribute descriptor of the attribute to get.</param>
        /// <returns>The <see cref="IRangeAttributeAccessor{TValueType}"/> with the requested descriptor.
        /// Or NULL if one with the descriptor could not be found.</returns>
        public IRangeAttributeAccessor<TValueType> GetAttribute<TValueType>(IRangeAttributeDescriptor<TValueType> descriptor) where TValueType : IComparable<TValueType>
        {
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    // The cast throws InvalidCastException if the matching accessor does not
                    // implement the range interface for TValueType.
                    return (IRangeAttributeAccessor<TValueType>)attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an <see cref="IAttributeAccessor{TValueType}"/> based on its <see cref="IAttributeDescriptor{TValueType}"/>.
        /// </summary>
        /// <typeparam name="TValueType">Data type of the attribute's value.</typeparam>
        /// <param name="descriptor">Attribute descriptor of the attribute to get.</param>
        /// <returns>The <see cref="IAttributeAccessor{TValueType}"/> with the requested descriptor or NULL if it could not be found.</returns>
        public IAttributeAccessor<TValueType> GetAttribute<TValueType>(IAttributeDescriptor<TValueType> descriptor)
        {
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    // The cast throws if the accessor's value type differs from TValueType.
                    return (IAttributeAccessor<TValueType>)attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the value of an attribute based on its <see cref="IAttributeDescriptor{TValueType}"/>.
        /// </summary>
        /// <typeparam name="TValueType">Data type of the attribute's value.</typeparam>
        /// <param name="descriptor">Attribute descriptor of the attribute to get.</param>
        /// <returns>Value of the requested attribute.</returns>
        /// <exception cref="ArgumentException">If an attribute with the requested descriptor could not be found.</exception>
        public TValueType GetAttributeValue<TValueType>(IAttributeDescriptor<TValueType> descriptor)
        {
            // Compares descriptors by reference, like every lookup here, and throws when none
            // matches instead of returning null.
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    return ((IAttributeAccessor<TValueType>)attribute).Value;
                }
            }

            throw new ArgumentException(string.Format(Resources.AttributedElement_MissingAttributeMsg, Type.Name, descriptor.Identifier), "descriptor");
        }

        /// <summary>
        /// If the element lacks the attribute, this returns the descriptor's initial value instead
        /// of throwing.
        /// </summary>
        public TValueType GetAttributeValueOrDefault<TValueType>(IAttributeDescriptor<TValueType> descriptor)
        {
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    return ((IAttributeAccessor<TValueType>)attribute).Value;
                }
            }

            return descriptor.InitialValue;
        }

        /// <summary>
        /// Returns false with attributeValue set to default when not found. A found accessor of
        /// another type still throws on the cast.
        /// </summary>
        public bool TryGetAttributeValue<TValueType>(IAttributeDescriptor<TValueType> descriptor, out TValueType attributeValue)
        {
            for (int i = 0; i < this.attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = this.attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    attributeValue = ((IAttributeAccessor<TValueType>)attribute).Value;
                    return true;
                }
            }

            attributeValue = default;

            return false;
        }

        /// <summary>
        /// Sets the value of an attribute based on its <see cref="IAttributeDescriptor{TValueType}"/>.
        /// Names longer than the maximum length of the name attribute are truncated.
        /// </summary>
        /// <typeparam name="TValueType">Data type of the attribute's value.</typeparam>
        /// <param name="descriptor">Attribute descriptor of the attribute to set.</param>
        /// <param name="value">Value to set.</param>
        /// <exception cref="ArgumentException">If an attribute with the descriptor could not be found.</exception>
        public void SetAttributeValue<TValueType>(IAttributeDescriptor<TValueType> descriptor, TValueType value)
        {
            // Only the first matching descriptor is considered. If its accessor is not of type
            // TValueType, the loop goes on and ends with ArgumentException.
            for (int i = 0; i < this.attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = this.attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    if (attribute is IAttributeAccessor<TValueType> typedAttribute)
                    {
                        // Only the element type's name descriptor is length-limited, and only when
                        // its accessor holds strings.
                        if(ReferenceEquals(typedAttribute.Descriptor, this.Type.NameAttributeDescriptor) 
                           && typedAttribute is IAttributeAccessor<string> nameAccessor)
                        {
                            // Null values, a null MaxLength, or strings within the limit are
                            // stored unchanged.
                            if (!(value is string stringValue)
                                || this.Type.NameAttributeDescriptor.MaxLength == null
                                || stringValue.Length <= this.Type.NameAttributeDescriptor.MaxLength)
                            {
                                typedAttribute.Value = value;
                            }
                            else
                            {
                                // Keeps the first MaxLength characters. With MaxLength 8,
                                // "FrontWashLeft" becomes "FrontWas".
                                nameAccessor.Value = stringValue.Substring(0, Type.NameAttributeDescriptor.MaxLength.Value);
                            }
                        }
                        else
                        {
                            typedAttribute.Value = value;
                        }

                        return;
                    }
                }
            }

            throw new ArgumentException(string.Format(Resources.AttributedElement_MissingAttributeMsg, Type.Name, descriptor.Identifier), "descriptor");
        }

        /// <summary>
        /// Resets an attribute to its initial value.
        /// </summary>
        /// <param name="descriptor">Descriptor of the attribute to reset.</param>
        /// <exception cref="ArgumentException">If an attribute with <see cref="IAttributeDescriptorBase"/> could not be found.</exception>
        public void ResetAttributeValue(IAttributeDescriptorBase descriptor)
        {
            // Compares by reference. ResetValue restores the descriptor's initial value on this
            // accessor only.
            for (int i = 0; i < attributes.Count; ++i)
            {
                IAttributeAccessorBase attribute = attributes[i];

                if (attribute.Descriptor == descriptor)
                {
                    attribute.ResetValue();
                    return;
                }
            }

            throw new ArgumentException(string.Format(Resources.AttributedElement_MissingAttributeMsg, Type.Name, descriptor.Identifier), "descriptor");
        }

        /// <summary>
        /// Sets the attribute values according to the attribute descriptors.
        /// </summary>
        /// <param name="attributeDescriptors">List of attribute descriptors used to create attributes. May be NULL.</param>
        private void CreateAttributes(IEnumerable<IAttributeDescriptorBase> attributeDescriptors)
        {
            // A null sequence adds nothing, which lets the optional additionalAttributes parameter
            // be omitted.
            if (attributeDescriptors != null)
            {
                foreach (IAttributeDescriptorBase attributeDescriptor in attributeDescriptors)
                {
                    // Runs during the base constructor, so the accessor receives this before any
                    // derived constructor has run.
                    attributes.Add(attributeDescriptor.CreateAttribute(this));
                }
            }
        }
    }
}
