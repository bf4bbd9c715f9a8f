/*
 * Defines 64-bit integer properties. A descriptor binds to LongProperty.Type, the singleton
 * LongPropertyType uses LongSerializer, and design-time and runtime properties are created for
 * each owner from the descriptor.
 */
using System;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    internal sealed class LongPropertyDescriptor : ValueTypePropertyDescriptor<long>
    {
        /// <summary>
        /// initialValue defaults to 0L, so a property built without one starts at zero.
        /// </summary>
        public LongPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, long initialValue = 0L, string description = null, string category = null)
            : base(identifier, displayName, LongProperty.Type, initialValue, access, description, category)
        {
        }

        public LongPropertyDescriptor(string name, ContentObjectPropertyAccess access, long initialValue = 0L, string description = null, string category = null)
            : base(name, LongProperty.Type, initialValue, access, description, category)
        {
        }
    }

    internal sealed class LongDesignTimeProperty : DesignTimeProperty<long>
    {
        internal LongDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }

    internal sealed class LongPropertyType : ValueTypePropertyType<long>
    {
        /// <summary>
        /// The constructor is private, so Instance is the only LongPropertyType and every long
        /// descriptor shares it.
        /// </summary>
        private LongPropertyType()
            : base(A.HC.K(26740), LongSerializer.Instance)
        {
        }

        public static readonly LongPropertyType Instance = new LongPropertyType();

        /// <summary>
        /// The base type calls this for each owner, and each call returns a new property object, so
        /// owners never share property state.
        /// </summary>
        protected override DesignTimeProperty<long> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
        {
            return new LongDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<long> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
        {
            return new LongRuntimeProperty(owner, description);
        }
    }

    internal sealed class LongRuntimeProperty : RuntimeProperty<long>
    {
        /// <summary>
        /// Both property kinds start from description.InitialValue, so design time and runtime
        /// agree on the default.
        /// </summary>
        public LongRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
