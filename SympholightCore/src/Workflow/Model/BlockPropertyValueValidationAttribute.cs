/*
 * Attribute pairing a validation delegate, which reports pass or fail and hands back an error
 * message through its out parameter, with an optional fixed error message that defaults to null.
 */
using System;

namespace SympholightCore.Workflow.Model {
	public class BlockPropertyValueValidationAttribute : BlockPropertyAttribute {
		public delegate bool ValidationDelegate(object value, out string errorMessage);

		static BlockPropertyValueValidationAttribute() {
			AttributeID = BlockPropertyAttribute.RegisterAttributeType(typeof(BlockPropertyValueValidationAttribute));
		}

		public BlockPropertyValueValidationAttribute(ValidationDelegate validationFunction, string validationErrorMessage = null) {
			// A null delegate is rejected at construction.
			ValidationFunction = validationFunction ?? throw new ArgumentNullException(nameof(validationFunction));
			ValidationErrorMessage = validationErrorMessage;
		}

		public ValidationDelegate ValidationFunction { get; }

		public string ValidationErrorMessage { get; }

		public static int AttributeID { get; }

		public override int ID => AttributeID;
	}
}
