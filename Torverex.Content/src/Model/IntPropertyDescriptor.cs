/*
 * Defines int-valued content properties. Descriptors bind to the shared IntProperty.Type, and the
 * singleton IntPropertyType, built with IntSerializer, creates the design-time and runtime
 * property objects for each owner from a descriptor. The two descriptor constructors differ only
 * in whether a separate display name is given.
 */
using System;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    public sealed class IntPropertyDescriptor : ValueTypePropertyDescriptor<int>
    {
        public IntPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, int initialValue = 0, string description = null, string category = null)
            : base(identifier, displayName, IntProperty.Type, initialValue, access, description, category)
        {
        }

        public IntPropertyDescriptor(string name, ContentObjectPropertyAccess access, int initialValue = 0, string description = null, string category = null)
            : base(name, IntProperty.Type, initialValue, access, description, category)
        {
        }
    }

    internal sealed class IntPropertyType : ValueTypePropertyType<int>
    {
        /// <summary>
        /// The constructor is private, so Instance is the only IntPropertyType and every int
        /// descriptor shares it.
        /// </summary>
        private IntPropertyType()
            : base(A.HC.K(26545), IntSerializer.Instance)
        {
        }

        public static readonly IntPropertyType Instance = new IntPropertyType();

        protected override DesignTimeProperty<int> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
        {
            return new IntDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<int> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
        {
            return new IntRuntimeProperty(owner, description);
        }
    }

    internal sealed class IntRuntimeProperty : RuntimeProperty<int>
    {
        /// <summary>
        /// The runtime value starts as the descriptor's InitialValue, which is 0 when the
        /// descriptor was built without one.
        /// </summary>
        public IntRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
