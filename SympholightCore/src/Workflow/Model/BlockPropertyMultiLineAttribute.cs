/*
 * Data-free attribute whose static constructor registers the type once, and ID returns the
 * resulting registry index.
 */
namespace SympholightCore.Workflow.Model {
	public class BlockPropertyMultiLineAttribute : BlockPropertyAttribute {
		public static int AttributeID { get; }

		static BlockPropertyMultiLineAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyMultiLineAttribute));
		}

		public override int ID => AttributeID;
	}
}
