/*
 * Attribute holding an inclusive pair of IComparable bounds; the constructor stores both, then
 * rejects a min greater than max, so equal bounds such as 5 and 5 are accepted.
 */
using System;

namespace SympholightCore.Workflow.Model {
	public class BlockPropertyValueRangeAttribute : BlockPropertyAttribute {
		static BlockPropertyValueRangeAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyValueRangeAttribute));
		}

		public BlockPropertyValueRangeAttribute(IComparable min, IComparable max) {
			this.Min = min;
			this.Max = max;

			if (min.CompareTo(max) > 0) throw new ArgumentException("min value was greater than max value");
		}

		public IComparable Min { get; }
		public IComparable Max { get; }

		public static int AttributeID { get; }

		public override int ID => AttributeID;
	}
}
