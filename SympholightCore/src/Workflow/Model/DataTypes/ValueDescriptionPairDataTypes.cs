/*
 * Defines block data types for value/description pairs that can be used only as block properties.
 * A generic abstract base builds design-time and runtime property objects from a descriptor whose
 * two type arguments both equal the pair type. It refuses every port request and passes through
 * only descriptors that already match. Three sealed subclasses bind index, GUID and string pairs
 * to their own serializers under the names "Index", "GUID" and "ID". Each subclass refuses all
 * conversions and exposes one shared instance.
 */
using System;
using Torverex.Base.Data;
using Torverex.Base.Data.Serialization;
using Torverex.Contracts.Internal;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The runtime value type for the ValueDescriptionPair of an unspecified value type.
    /// </summary>
    internal abstract class ValueDescriptionPairDataType<TValueType> : ValueTypeBlockDataType<TValueType>
        where TValueType : ValueDescriptionPair
    {
        /// <summary>
        /// The name, numeric flag and serializer go straight to the base; every subclass here
        /// passes false, so no pair type is flagged numeric.
        /// </summary>
        protected ValueDescriptionPairDataType(string name, bool isNumericType, Torverex.Contracts.Internal.IValueTypeSerializer<TValueType> serializer) : base(name, isNumericType, serializer)
        {
        }

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            // These pair types support block properties only; every port request throws.
            throw new InvalidOperationException("ValueDescriptionPair objects cannot be used with Workflow ports.");
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
        {
            // Throws InvalidCastException if the descriptor's type arguments differ from
            // TValueType.
            var specificDescription = (BlockPropertyDescriptor<TValueType, TValueType>)description;
            // The descriptor's initial value seeds the new property, so design-time and runtime
            // instances start from the same value.
            return new ValueDescriptionPairDesignTimeBlockProperty<TValueType>(specificDescription, owner, specificDescription.InitialValue);
        }

        /// <summary>
        /// This matches the design-time port refusal, so a pair type on a port fails both when the
        /// workflow is designed and when it runs.
        /// </summary>
        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
        {
            throw new InvalidOperationException("ValueDescriptionPair objects cannot be used with Workflow ports.");
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            // This uses the same cast rule as the design-time overload: a descriptor whose type
            // arguments are not both TValueType throws InvalidCastException here.
            var specificDescription = (BlockPropertyDescriptor<TValueType, TValueType>)description;
            
            return new ValueDescriptionPairRuntimeBlockProperty<TValueType>(owner, specificDescription, specificDescription.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // The descriptor is returned unchanged when it already matches; a descriptor of any
            // other type cannot be converted.
            if (source as BlockPropertyDescriptor<TValueType, TValueType> == null)
            {
                // A null source also lands here, because the as-cast yields null for it.
                throw new InvalidOperationException("The type of content object block properties is not changeable.");
            }

            return source;
        }
    }
    
    /// <summary>
    /// Index pairs are registered under the name "Index" and are read and written by
    /// IndexDescriptionPairDataTypeSerializer.
    /// </summary>
    internal sealed class IndexDescriptionPairDataType : ValueDescriptionPairDataType<IndexDescriptionPair>
    {
        private IndexDescriptionPairDataType() : base("Index", false, IndexDescriptionPairDataTypeSerializer.Instance)
        {
        }

        protected override bool CheckCanConvert(Type from)
        {
            // Pair types accept no conversions, so DoConvert only throws.
            return false;
        }

        protected override IndexDescriptionPair DoConvert<TOtherType>(TOtherType other)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The private constructor makes this shared field the only way to obtain the type.
        /// </summary>
        public static IndexDescriptionPairDataType Instance = new IndexDescriptionPairDataType();
    }

    internal sealed class GuidDescriptionPairDataType : ValueDescriptionPairDataType<GuidDescriptionPair>
    {
        private GuidDescriptionPairDataType()
            : base("GUID", false, GuidDescriptionPairSerializer.Instance)
        {
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override GuidDescriptionPair DoConvert<TOtherType>(TOtherType other)
        {
            throw new InvalidOperationException();
        }
        
        public static GuidDescriptionPairDataType Instance = new GuidDescriptionPairDataType();
    }

    internal sealed class StringDescriptionPairDataType : ValueDescriptionPairDataType<StringDescriptionPair>
    {
        /// <summary>
        /// The string pair type is registered under the name "ID", not "String".
        /// </summary>
        private StringDescriptionPairDataType() : base("ID", false, StringDescriptionPairSerializer.Instance)
        {
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override StringDescriptionPair DoConvert<TOtherType>(TOtherType other)
        {
            throw new InvalidOperationException();
        }

        public static StringDescriptionPairDataType Instance = new StringDescriptionPairDataType();
    }
}
