using Torverex.Base.Data;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
  /// <summary>
  /// Defines the C# side of the Check Property block. Contains the descriptors for the block type, the properties and the triggers.
  /// </summary>
  internal static class CheckObjectPropertyBlock
  {
    /// <summary>
    /// The block type.
    /// </summary>
    public static readonly IBlockType Type;

    /// <summary>
    /// Defines the display name of the run port.
    /// </summary>
    public const string RunPortDisplayName = "Perform Check";

    /// <summary>
    /// Defines the property identifier for the property 'TargetObject'.
    /// </summary>
    public const string PropertyIdentifierTargetObject = "TargetProperty";

    /// <summary>
    /// Defines the property identifier for the property 'Comparand'.
    /// </summary>
    public const string PropertyIdentifierComparand = "Comparand";

    /// <summary>
    /// Defines the object for checking.
    /// </summary>
    public static readonly ContentObjectBlockPropertyDescriptor PropertyObject;

    /// <summary>
    /// Defines the compare operator.
    /// </summary>
    public static readonly EnumBlockPropertyDescriptor<CompareOperator> PropertyCompareOperator;

    /// <summary>
    /// Defines the out port for the true result.
    /// </summary>
    public static readonly BoolPortDescriptor PortConditionMet;

    /// <summary>
    /// Initializes the class and its <see cref="CheckObjectPropertyBlock.Type"/>.
    /// </summary>
    static CheckObjectPropertyBlock()
    {
      // Identifier and display name are both "Object". This descriptor and the operator descriptor
      // share the group "Target Settings" so they are shown together.
      PropertyObject = new ContentObjectBlockPropertyDescriptor("Object",
                                                                "Object",
                                                                ContentObjectDataTypeProvider.UnfilteredType,
                                                                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                                                "The object to check the property for.",
                                                                "Target Settings");

      // The default is Equals. This descriptor is left out of the static property list; the
      // design-time block adds it only when the chosen property is numeric.
      PropertyCompareOperator = new EnumBlockPropertyDescriptor<CompareOperator>("Compare Operator",
                                                                                 "Compare Operator",
                                                                                 CompareOperator.Equals,
                                                                                 WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                                                                 "The relation of the object property and the comparand to check.",
                                                                                 "Target Settings");

      // Only the result port is declared statically. The comparand port and property depend on the
      // chosen object's property type and are added at design time.
      PortConditionMet = new BoolPortDescriptor("ConditionMet",
                                                "Is equal",
                                                PortDirection.Out,
                                                AllowedPortModes.Active);
      // Define types
      IPortDescriptor[] portDescriptors = { PortConditionMet };
      // Only the object property is static. The target property, operator and comparand are built
      // at design time from the chosen content object.
      BlockPropertyDescriptor[] propertyDescriptors = { PropertyObject };

      Type = new EventTriggeredBlockType("CheckObjectProperty", "Check Property", true, portDescriptors, propertyDescriptors);
    }
  }
}
