/*
 * Registry that gives each attribute subclass an integer ID equal to its position in a static list
 * of type full names. Each subclass registers in its static constructor, which runs before any
 * instance is built, so the base constructor's check passes; GetAttributeId returns -1 for types
 * never registered.
 */
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Model {
	public abstract class BlockPropertyAttribute {
		private static readonly List<string> _attributeTypes = new List<string>();

		public abstract int ID { get; }

		protected BlockPropertyAttribute() {
			if (!_attributeTypes.Contains(this.GetType().FullName)) throw new InvalidOperationException("Every subclass of BlockPropertyAttribute must be registered.");
		}

		public static int GetAttributeId(Type attributeType)
		{
			return _attributeTypes.IndexOf(attributeType.FullName);
		}
		protected static int RegisterAttributeType(Type attributeType) {
			if (!attributeType.IsSubclassOf(typeof(BlockPropertyAttribute))) throw new ArgumentException("Can only register subclasses of BlockPropertyAttribute");
			if (_attributeTypes.Contains(attributeType.FullName)) throw new ArgumentException("Attribute type " + attributeType.FullName + " is already registered");
			_attributeTypes.Add(attributeType.FullName);
			return _attributeTypes.Count - 1;
		}
	}
}
