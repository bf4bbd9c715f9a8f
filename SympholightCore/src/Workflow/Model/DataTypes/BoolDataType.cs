using System;
using System.Globalization;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// Boolean block data type.
    /// </summary>
    internal sealed class BoolDataType : ValueTypeBlockDataType<bool>
    {
        public static BoolDataType Instance = new BoolDataType();

        BoolDataType() : base("Bool", false, BoolSerializer.Instance) { }

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
        {
            var d = (BlockPropertyDescriptor<bool, bool>)description;
            return new BoolDesignTimeBlockProperty(d, owner, d.InitialValue);
        }

        /// <summary>
        /// Accepts numbers (non-zero is true) and the strings "True"/"False".
        /// </summary>
        protected override bool CheckCanConvert(Type from)
        {
            return (from == typeof(long) || from == typeof(int) || from == typeof(double) || from == typeof(float) || from == typeof(string));
        }

        protected override bool DoConvert<TOtherType>(TOtherType other)
        {
            return System.Convert.ToBoolean(other, CultureInfo.InvariantCulture);
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
        {
            return new RuntimeDataPort<bool>(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            var d = (BlockPropertyDescriptor<bool, bool>)description;
            return new BoolRuntimeBlockProperty(owner, d, d.InitialValue);
        }

        /// <summary>
        /// Moves the property to Bool while keeping its old type selectable and its attributes.
        /// </summary>
        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
            availableTypes.Remove(Instance);
            availableTypes.Add(source.Type);

            var result = new BoolBlockPropertyDescriptor(source.Identifier, source.DisplayName, false, source.Access, source.Description, source.Category, availableTypes.ToArray());
            result.SetAttributes(source.GetAttributes());
            return result;
        }
    }

    /// <summary>
    /// The data types a port or property may take when any type is allowed.
    /// </summary>
    internal static class AllDataTypes
    {
        public static readonly IBlockDataType[] List =
        {
            BoolDataType.Instance,
            Int64DataType.Instance,
            DoubleDataType.Instance,
            StringDataType.Instance,
            DateTimeDataType.Instance
        };
    }

    /// <summary>
    /// The primitive data types: bool, numbers and text.
    /// </summary>
    internal static class AllPrimitiveDataTypes
    {
        public static readonly IBlockDataType[] List =
        {
            BoolDataType.Instance,
            Int64DataType.Instance,
            DoubleDataType.Instance,
            StringDataType.Instance
        };
    }
}
