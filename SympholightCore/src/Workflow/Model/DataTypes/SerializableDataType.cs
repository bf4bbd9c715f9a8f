/*
 * Describes a generic block data type for any type implementing ISerializableData, with one
 * singleton per closed generic type, usable as data ports and block properties. The constructor
 * requires the type argument to expose a constructor taking a single string. Text conversion comes
 * from SerializableSerializer for the same type argument. Property factories expect the dedicated
 * SerializableBlockPropertyDescriptor rather than the two-argument generic descriptor, and nothing
 * converts into this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The SerializableData data type.
    /// </summary>
    internal sealed class SerializableDataType<TSerializableType> 
                        : ValueTypeBlockDataType<TSerializableType>
                        where TSerializableType : ISerializableData
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private SerializableDataType()
            : base("TSerializableType", false, Torverex.Base.Data.Serialization.SerializableSerializer<TSerializableType>.Instance)
        {
            // GetConstructor with a type array finds only public instance constructors, so a
            // private or protected string constructor also fails this check. The constructor runs
            // from the static Instance initializer, so the exception surfaces as
            // TypeInitializationException on first use of this closed type. That type argument
            // then stays unusable.
            if (typeof(TSerializableType).GetConstructor(new []{typeof(string)}) == null)
                throw new InvalidOperationException("TSerializableType does not contain a constructor with a string as the only parameter.");
        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static SerializableDataType<TSerializableType> Instance = new SerializableDataType<TSerializableType>();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, 
                                                                                    BlockPropertyDescriptor description)
        {
            // Throws InvalidCastException unless the descriptor is a
            // SerializableBlockPropertyDescriptor for the same type argument; the runtime property
            // factory has the same precondition.
            SerializableBlockPropertyDescriptor<TSerializableType> descriptorT = (SerializableBlockPropertyDescriptor<TSerializableType>)description;

            return new SerializableDesignTimeBlockProperty<TSerializableType>(descriptorT, owner, descriptorT.InitialValue);
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override TSerializableType DoConvert<TOtherType>(TOtherType other)
        {
            // Every argument throws, matching CheckCanConvert refusing all source types.
            throw new InvalidOperationException();
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, 
                                                                        IPortDescriptor description,
                                                                        IPortAttribute[] attributes)
        {
            return new RuntimeDataPort<TSerializableType>(owner, (DataPortDescriptor) description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner,
                                                                                BlockPropertyDescriptor description)
        {
            SerializableBlockPropertyDescriptor<TSerializableType> descriptorT = (SerializableBlockPropertyDescriptor<TSerializableType>)description;

            return new SerializableRuntimeBlockProperty<TSerializableType>(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // Allowed types are the source's list without duplicates or this closed type's
            // instance, plus the source's own type. A null list yields just that type.
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                                        ? new HashSet<IBlockDataType>(source.DataTypes)
                                                        : new HashSet<IBlockDataType>();

            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            // default(TSerializableType) is null when the type argument is a class, and a zeroed
            // struct when it is a value type.
            SerializableBlockPropertyDescriptor<TSerializableType> result = new SerializableBlockPropertyDescriptor<TSerializableType>(source.Identifier,
                                                                                        source.DisplayName,
                                                                                        default(TSerializableType),
                                                                                        source.Access,
                                                                                        source.Description,
                                                                                        source.Category,
                                                                                        allowedDataTypes.ToArray());
            // Source attributes are copied onto the new descriptor after construction.
            result.SetAttributes(source.GetAttributes());

            return result;
        }
    }
}
