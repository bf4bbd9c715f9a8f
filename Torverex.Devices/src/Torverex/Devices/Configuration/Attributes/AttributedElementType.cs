/*
 * Describes the attribute set of one kind of element: a type name, an ordered read-only list of
 * attribute descriptors, and the descriptor used for the element's name. The constructor fills a
 * private list once and exposes it only through a read-only wrapper, so the set cannot be changed
 * through this class afterwards. When default attributes are requested, the name descriptor and
 * AttributedElement's ID descriptor are placed before the given descriptors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
    /// <summary>
    /// Attribut-Definition eines Objektes
    /// </summary>
    public abstract class AttributedElementType : IAttributedElementType
    {
        private readonly string _name;
        private readonly ReadOnlyCollection<IAttributeDescriptorBase> _attributes;
        private readonly IStringAttributeDescriptor _nameAttributeDescriptor;
        private readonly List<IAttributeDescriptorBase> _attributesList = new List<IAttributeDescriptorBase>();


        protected AttributedElementType(string name, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null, bool needsDefaultAttributes = false)
        {
            _name = name;
            // A null argument selects the shared default name descriptor, which has no length
            // limit. This line must run before AddDefaultAttributes, which reads
            // NameAttributeDescriptor.
            _nameAttributeDescriptor = nameAttributeDescriptor ?? DefaultNameAttributeDescriptor;
            if (needsDefaultAttributes)
            {
                _attributesList.AddRange(AddDefaultAttributes(attributes));
            }
            else if (attributes != null)
            {
                _attributesList.AddRange(attributes);
            }
            // AsReadOnly wraps the same list rather than copying it, so the wrapper and the list
            // stay in step.
            _attributes = _attributesList.AsReadOnly();
        }

        /// <summary>
        /// These name descriptors are shared by all element types and differ only in maximum
        /// length: none, 32, 32 and 64 characters.
        /// </summary>
        public static IStringAttributeDescriptor DefaultNameAttributeDescriptor = new StringAttributeDescriptor("Name", "Bezeichnung des Objektes", string.Empty, null);

        public static IStringAttributeDescriptor LegacyNameAttributeDescriptor = new StringAttributeDescriptor("Name", "Bezeichnung des Objektes", string.Empty, 32);

        public static IStringAttributeDescriptor SymplNameAttributeDescriptor = new StringAttributeDescriptor("Name", "Bezeichnung des Objektes", string.Empty, 32);

        public static IStringAttributeDescriptor SympholightNameAttributeDescriptor = new StringAttributeDescriptor("Name", "Bezeichnung des Objektes", string.Empty, 64);

        #region Implementation of IAttributedElementType

        public string Name { get { return _name; } }

        public ReadOnlyCollection<IAttributeDescriptorBase> Attributes { get { return _attributes; } }

        /// <summary>
        /// Der NameAttributedeskriptor des Elementes.
        /// </summary>
        public IStringAttributeDescriptor NameAttributeDescriptor { get { return _nameAttributeDescriptor; } }

        #endregion

        /// <summary>
        /// Standard Attribute hinzufügen: Name, Id;
        /// </summary>
        private IEnumerable<IAttributeDescriptorBase> AddDefaultAttributes(IEnumerable<IAttributeDescriptorBase> attributes)
        {
            // For example, attributes A and B yield Name, ID, A, B, and null attributes yield just
            // Name and ID.
            var defaultAttributes = new List<IAttributeDescriptorBase>() { NameAttributeDescriptor, AttributedElement.IDAttributeDescriptor };
            if (attributes != null)
                defaultAttributes.AddRange(attributes);
            return defaultAttributes;
        }
    }
}
