/*
 * Defines the property types for HdrIntensity values, each a singleton with a private constructor.
 * The single-value type serializes with HdrIntensitySerializer and builds design-time and runtime
 * instances that start from the descriptor's initial value. The collection type builds
 * HdrIntensityCollectionDesignTimeProperty, which persists each item with invariant-culture
 * ToString and reads it back with TryParse. HdrIntensityProperty.Type exposes the single-value
 * instance, and HdrIntensityCollectionProperty.Type exposes the collection instance that
 * HdrIntensityCollectionPropertyDescriptor passes to its base.
 */
using System;

using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    internal sealed class HdrIntensityPropertyType : ValueTypePropertyType<HdrIntensity>
    {
        public static readonly HdrIntensityPropertyType Instance = new HdrIntensityPropertyType();

        private HdrIntensityPropertyType() 
            : base("HdrIntensityPropertyType", HdrIntensitySerializer.Instance)
        {                  
        }

        protected override DesignTimeProperty<HdrIntensity> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description)
        {
            return new DesignTimeHdrIntensityProperty(owner, description);
        }

        protected override RuntimeProperty<HdrIntensity> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description)
        {
            return new RuntimeHdrIntensityProperty(owner, description);
        }
    }

    internal sealed class DesignTimeHdrIntensityProperty : DesignTimeProperty<HdrIntensity>
    {
        internal DesignTimeHdrIntensityProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description) 
            : base(owner, description, description.InitialValue)
        {
        }
    }

    internal sealed class RuntimeHdrIntensityProperty : RuntimeProperty<HdrIntensity>
    {
        public RuntimeHdrIntensityProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description) 
            : base(owner, description, description.InitialValue)
        {
        }
    }

    /// <summary>
    /// Exposes the collection singleton under the base CollectionPropertyType type for descriptors
    /// to use.
    /// </summary>
    internal static class HdrIntensityCollectionProperty
    {
        public static readonly CollectionPropertyType<HdrIntensity> Type = HdrIntensityCollectionPropertyType.Instance;
    }

    internal sealed class HdrIntensityCollectionPropertyType : CollectionPropertyType<HdrIntensity>
    {
        /// <summary>
        /// The name is passed in, unlike the single-value type, which hard-codes its name.
        /// </summary>
        public static readonly HdrIntensityCollectionPropertyType Instance = new HdrIntensityCollectionPropertyType("HdrIntensityCollectionPropertyType");

        private HdrIntensityCollectionPropertyType(string name)
            : base(name)        
        {                  
        }

        /// <summary>
        /// Only the design-time factory is overridden here, returning the class that converts items
        /// to and from their stored strings.
        /// </summary>
        protected override DesignTimeProperty<CollectionPropertyValue<HdrIntensity>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<HdrIntensity>, CollectionPropertyValue<HdrIntensity>> description)
        {
            return new HdrIntensityCollectionDesignTimeProperty(owner, description);
        }
    }
}
