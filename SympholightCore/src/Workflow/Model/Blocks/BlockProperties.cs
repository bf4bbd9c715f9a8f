using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Model.Blocks
{
    /// <summary>
    /// The data type of bool ports and properties.
    /// </summary>
    internal static class BoolBlockProperty
    {
        public static readonly IBlockDataType Type = BoolDataType.Instance;
    }

    internal static class Int64BlockProperty
    {
        public static readonly IBlockDataType Type = Int64DataType.Instance;
    }

    internal static class DoubleBlockProperty
    {
        public static readonly IBlockDataType Type = DoubleDataType.Instance;
    }

    internal static class StringBlockProperty
    {
        public static readonly IBlockDataType Type = StringDataType.Instance;
    }

    internal static class DateTimeBlockProperty
    {
        public static readonly IBlockDataType Type = DateTimeDataType.Instance;
    }

    internal static class ObjectBlockProperty
    {
        public static readonly IBlockDataType Type = ObjectDataType.Instance;
    }

    internal static class ProPhotoColorBlockProperty
    {
        public static readonly IBlockDataType Type = ProPhotoColorDataType.Instance;
    }
}
