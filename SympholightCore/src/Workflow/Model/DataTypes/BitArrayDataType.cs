using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The bit field data type (<see cref="BitArray"/>).
    /// </summary>
    internal class BitArrayDataType : ValueTypeBlockDataType<BitArray>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private BitArrayDataType()
            : base("BitArray", false, BitArraySerializer.Instance)
        {
        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static BitArrayDataType Instance = new BitArrayDataType();

        /// <summary>
        /// Ports of this type are not supported; it is only available as a block property.
        /// </summary>
        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            throw new NotSupportedException();
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<BitArray, BitArray> descriptorT = (BlockPropertyDescriptor<BitArray, BitArray>)description;

            return new BitArrayDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
        {
            throw new NotSupportedException();
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<BitArray, BitArray> descriptorT = (BlockPropertyDescriptor<BitArray, BitArray>)description;

            return new BitArrayRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        /// <summary>
        /// Builds a bit field property descriptor from another descriptor, keeping its identity,
        /// texts, access, category and attributes.
        /// </summary>
        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                            ? new HashSet<IBlockDataType>(source.DataTypes)
                                            : new HashSet<IBlockDataType>();
            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            BitArrayBlockPropertyDescriptor result = new BitArrayBlockPropertyDescriptor(source.Identifier,
                                                                                        source.DisplayName,
                                                                                        new BitArray(0),
                                                                                        source.Access,
                                                                                        source.Description,
                                                                                        source.Category,
                                                                                        allowedDataTypes.ToArray());

            result.SetAttributes(source.GetAttributes());

            return result;
        }

        /// <summary>
        /// Nothing converts to a bit field, so DoConvert is not meant to be reached.
        /// </summary>
        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override BitArray DoConvert<TOtherType>(TOtherType other)
        {
            throw new NotSupportedException();
        }
    }
}
