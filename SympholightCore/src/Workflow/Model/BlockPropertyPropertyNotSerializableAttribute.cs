/*
 * Data-free attribute whose static constructor registers the type once, letting the base
 * constructor's registration check succeed; ID returns the index.
 */
namespace SympholightCore.Workflow.Model {
	public class BlockPropertyPropertyNotSerializableAttribute : BlockPropertyAttribute {
		static BlockPropertyPropertyNotSerializableAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyPropertyNotSerializableAttribute));
		}

		public static int AttributeID { get; }

		public override int ID => AttributeID;
	}
}
