/*
 * Attribute carrying a single Visible flag fixed at construction; registration in the static
 * constructor happens before the base constructor checks it, and ID returns that stored index.
 */
namespace SympholightCore.Workflow.Model {
	public class BlockPropertyPropertyGridVisibleAttribute : BlockPropertyAttribute {
		static BlockPropertyPropertyGridVisibleAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyPropertyGridVisibleAttribute));
		}

		public BlockPropertyPropertyGridVisibleAttribute(bool visible) {
			this.Visible = visible;
		}

		public bool Visible { get; }

		public static int AttributeID { get; }

		public override int ID => AttributeID;
	}
}
