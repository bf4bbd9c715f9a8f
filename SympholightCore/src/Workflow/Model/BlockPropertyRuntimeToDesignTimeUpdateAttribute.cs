/*
 * Data-free attribute registered by its static constructor before any instance exists, so ID
 * returns the index the base registry assigned.
 */
namespace SympholightCore.Workflow.Model {
	public class BlockPropertyRuntimeToDesignTimeUpdateAttribute : BlockPropertyAttribute {
		static BlockPropertyRuntimeToDesignTimeUpdateAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyRuntimeToDesignTimeUpdateAttribute));
		}

		public static int AttributeID { get; }

		public override int ID => AttributeID;
	}
}
