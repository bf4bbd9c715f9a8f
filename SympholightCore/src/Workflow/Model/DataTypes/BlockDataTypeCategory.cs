/*
 * Lists the broad kinds a block data type can report as its category.
 */
namespace SympholightCore.Workflow.Model.DataTypes
{
    public enum BlockDataTypeCategory
    {
        Number,
        Text,
        Bool,
        Object
    }
}
