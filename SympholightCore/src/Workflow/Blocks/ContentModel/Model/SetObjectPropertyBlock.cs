/*
 * Declares the fixed description of the "Set Property" workflow block: a content-object property
 * identified as "Object", and an event-triggered block type with no ports of its own.
 */
namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
  using SympholightCore.Workflow.Model;
  using SympholightCore.Workflow.Model.DataTypes;
  using SympholightCore.Workflow.Model.Descriptors;

  internal static class SetObjectPropertyBlock
  {
    public const string PropertyIdentifierObject = "Object";
    public const string PropertyIdentifierTargetObject = "TargetProperty";
    public const string PropertyIdentifierNewValue = "NewValue";

    public static readonly IBlockType Type;
    public static readonly ContentObjectBlockPropertyDescriptor PropertyObject;

    /// <summary>
    /// PropertyObject is assigned before Type because Type's property array captures its value at
    /// construction; building Type first would store null there.
    /// </summary>
    static SetObjectPropertyBlock()
    {
      PropertyObject =
        new ContentObjectBlockPropertyDescriptor(
          PropertyIdentifierObject, PropertyIdentifierObject, ContentObjectDataTypeProvider.UnfilteredType,
          WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The object to change the property for.", "Target Settings");
      Type =
        new EventTriggeredBlockType(
          "SetObjectProperty", "Set Property", true,
          new IPortDescriptor[0], new BlockPropertyDescriptor[] { PropertyObject }, null);
    }
  }
}
