/*
 * Root of the attribute descriptor hierarchy. It keeps the immutable identifier and description
 * and leaves CreateAttribute abstract, so each concrete descriptor decides which accessor type it
 * builds for an owner.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public abstract class AttributeDescriptorBase : IAttributeDescriptorBase
    {
        private readonly string _identifier;
        private readonly string _description;

        /// <summary>
        /// Each subclass returns its own accessor type here, binding the given owner to this
        /// descriptor.
        /// </summary>
        public abstract IAttributeAccessorBase CreateAttribute(IAttributedElement owner);

        /// <summary>
        /// Neither string is checked, so a null identifier or description is stored and returned as
        /// is.
        /// </summary>
        protected AttributeDescriptorBase(string identifier, string description)
        {
            _identifier = identifier;
            _description = description;
        }

        public string Identifier
        {
            get
            {
                return _identifier;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }
    }
}
