/*
 * Data-free attribute registered once by its static constructor, so ID yields its fixed index in
 * the base registry.
 */
namespace SympholightCore.Workflow.Model {
	public class BlockPropertyPasswordAttribute : BlockPropertyAttribute {
		public static int AttributeID { get; }

		static BlockPropertyPasswordAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyPasswordAttribute));
		}

		public override int ID => AttributeID;
	}
}
