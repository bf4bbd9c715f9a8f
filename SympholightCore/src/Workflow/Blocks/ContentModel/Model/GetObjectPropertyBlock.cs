/*
 * Holds the static definition of the "GetObjectProperty" block type and the identifiers shared
 * with its design-time block. The static constructor builds the one Object property descriptor and
 * registers the type with that single property and no ports. The design-time block adds the target
 * selector and output port to each instance later, looking them up by these identifiers.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
	internal static class GetObjectPropertyBlock
	{
		//
		// Core
		//

		#region Constants

		public const string PropertyIdentifierObject = "Object";
		/// <summary>
		/// Identifier of the target-property selector that the design-time block creates per
		/// instance, not of a content object.
		/// </summary>
		public const string PropertyIdentifierTargetObject = "TargetProperty";
		public const string PropertyIdentifierOutputValue = "OutputValue";

		public const string TargetSettingsCategoryText = "Target Settings";

		#endregion

		#region Public properties

		public static readonly IBlockType Type;
		public static readonly ContentObjectBlockPropertyDescriptor PropertyObject;

		#endregion

		#region Constructors

		static GetObjectPropertyBlock()
		{
			PropertyObject = new ContentObjectBlockPropertyDescriptor(PropertyIdentifierObject, PropertyIdentifierObject, ContentObjectDataTypeProvider.UnfilteredType,
				WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The object to get the property from.", TargetSettingsCategoryText);

			// No fixed ports: each design-time block sets its own output and event ports once an
			// object and property are chosen.
			IPortDescriptor[] portDescriptors = new IPortDescriptor[0];
			BlockPropertyDescriptor[] blockPropertyDescriptors = new BlockPropertyDescriptor[] { PropertyObject };

			Type = new EventTriggeredBlockType("GetObjectProperty", "Get Property", true, portDescriptors, blockPropertyDescriptors, null);
		}

		#endregion
	}
}
