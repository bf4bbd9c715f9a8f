/*
 * Defines properties that hold arrays of longs. Descriptors bind to LongArrayProperty.Type, whose
 * singleton type uses LongArraySerializer and creates the plain design-time and runtime property
 * objects. All of these types are internal to the assembly.
 */
using System;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    /// <summary>
    /// The initial value defaults to null, so a property built without one starts with no array
    /// rather than an empty one.
    /// </summary>
    internal sealed class LongArrayPropertyDescriptor : ValueTypePropertyDescriptor<long[]>
    {
        public LongArrayPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, long[] initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, LongArrayProperty.Type, initialValue, access, description, category)
        {
        }

        public LongArrayPropertyDescriptor(string name, ContentObjectPropertyAccess access, long[] initialValue = null, string description = null, string category = null)
            : base(name, LongArrayProperty.Type, initialValue, access, description, category)
        {
        }
    }
    internal static class LongArrayProperty
    {
        public static readonly ValueTypePropertyType<long[]> Type = LongArrayPropertyType.Instance;
    }

    /// <summary>
    /// Adds nothing to its base beyond starting from the descriptor's InitialValue; saving and
    /// loading are left to the base class.
    /// </summary>
    internal sealed class LongArrayDesignTimeProperty : DesignTimeProperty<long[]>
    {
        internal LongArrayDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }

    internal sealed class LongArrayPropertyType : ValueTypePropertyType<long[]>
    {
        /// <summary>
        /// LongArraySerializer is handed to the base type, so this type needs no save or load
        /// overrides of its own.
        /// </summary>
        private LongArrayPropertyType()
            : base(A.HC.K(26727), LongArraySerializer.Instance)
        {
        }

        public static readonly LongArrayPropertyType Instance = new LongArrayPropertyType();

        protected override DesignTimeProperty<long[]> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
        {
            return new LongArrayDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<long[]> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
        {
            return new LongArrayRuntimeProperty(owner, description);
        }
    }

    /// <summary>
    /// Starts from the descriptor's InitialValue, which may be null.
    /// </summary>
    internal sealed class LongArrayRuntimeProperty : RuntimeProperty<long[]>
    {
        public LongArrayRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
