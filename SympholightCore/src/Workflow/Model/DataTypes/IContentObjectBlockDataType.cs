/*
 * A block data type whose values belong to a content class.
 */
namespace SympholightCore.Workflow.Model.DataTypes
{
    using Torverex.Content.Model;

    public interface IContentObjectBlockDataType : IBlockDataType
    {
        ContentClass ContentClass { get; }
    }
}
