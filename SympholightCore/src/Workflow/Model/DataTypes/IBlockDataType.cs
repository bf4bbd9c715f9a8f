/*
 * Defines how a workflow block data type names its design-time and runtime value types and builds
 * typed ports and properties for design-time blocks. It also converts values from other types. The
 * internal interfaces add runtime port and property creation, and copying a design-time property
 * value onto a runtime property, which takes an opaque security token.
 */
namespace SympholightCore.Workflow.Model.DataTypes
{
    using System;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model.Descriptors;

    /// <summary>
    /// Attaches the base component-model TypeConverter, so tools find no converter specific to data
    /// types.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.TypeConverter))]
    public interface IBlockDataType
    {
        bool IsNumericType { get; }

        string Name { get; }

        Type DesignTimeValueType { get; }

        Type RuntimeValueType { get; }

        BlockDataTypeCategory DataTypeCategory { get; }

        string ToString();

        IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description);

        IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description);

        string GetTextValueFromPort(RuntimePort port);

        bool CanConvertDesignTime(Type from);

        bool CanConvertRuntime(Type from);

        /// <summary>
        /// The source keeps its static type through the generic parameter, while the converted
        /// result comes back as object.
        /// </summary>
        object ConvertDesignTime<TOtherType>(TOtherType from);

        object ConvertRuntime<TOtherType>(TOtherType from);
    }

    internal interface IBlockDataTypeInternal : IBlockDataType
    {
        RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes);

        RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description);

        BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source);

        void AssignDesignTimePropertyValueToRuntime(IDesignTimeBlockProperty source, RuntimeBlockProperty target, object securityToken);
    }

    /// <summary>
    /// Redeclares both runtime factory methods with the same signatures as the non-generic internal
    /// interface, so a single implementation in a class satisfies both.
    /// </summary>
    internal interface IBlockDataTypeInternal<TDesignTimeValueType, TRuntimeValueType> :
        IBlockDataType<TDesignTimeValueType, TRuntimeValueType>, IBlockDataType
    {
        RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes);

        RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description);
    }
}
