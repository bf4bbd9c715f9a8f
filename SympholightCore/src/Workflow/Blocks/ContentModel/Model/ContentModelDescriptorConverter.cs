/*
 * Translates content-model property types into workflow descriptors, either block properties or
 * data ports. Both paths use the same type mapping: Angle, Double and Float become double; Bool
 * becomes bool; Byte, Int and Long become Int64; String stays string; and a generic property type
 * whose first generic argument is an enum becomes an enum property or an Int64 port. The overloads
 * that take a source descriptor copy its identifier (unless one is given), display name,
 * description and initial value. Block properties also copy a value range. Unmapped types give an
 * object port, but no block property (null).
 */
using System;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
	public static class ContentModelDescriptorConverter
	{
		//
		// Core
		//

		public static BlockPropertyDescriptor CreateWorkflowBlockPropertyDescriptor(ContentObjectPropertyDescriptor source, WorkflowPropertyAccess access, string category, string identifier = null)
		{
			// The identifier parameter, when given, replaces the source identifier, so one content
			// property can back a descriptor with a fixed workflow identifier.
			BlockPropertyDescriptor prop = InternallyCreateWorkflowBlockPropertyDescriptor(source, source.Type, identifier ?? source.Identifier, source.DisplayName,
				access, source.Description, category);
			// prop is null for types the mapping does not cover; the range lookup is then skipped
			// and null goes back to the caller.
			if (prop != null)
			{
				//Check if we have a value range that needs to be added
				ContentObjectPropertyValueRangeAttribute valueRangeAtt = source.GetAttribute(ContentObjectPropertyValueRangeAttribute.AttributeID) as ContentObjectPropertyValueRangeAttribute;
				if (valueRangeAtt != null)
				{
					// The content attribute's Min and Max are cast to IComparable and copied as
					// they are, so an attribute holding values that do not implement it throws
					// InvalidCastException here.
					prop.AddAttributes(new BlockPropertyValueRangeAttribute((IComparable)valueRangeAtt.Min, (IComparable)valueRangeAtt.Max));
				}
			}
			return prop;
		}

		public static BlockPropertyDescriptor CreateWorkflowBlockPropertyDescriptor(ContentObjectPropertyType type, string identifier, string displayName, WorkflowPropertyAccess access, string description, string category)
		{
			// Without a source descriptor, every initial value falls back to a default: 0 for
			// numbers, false, a null string, or the enum's zero value.
			return InternallyCreateWorkflowBlockPropertyDescriptor(null, type, identifier, displayName, access, description, category);
		}

		public static DataPortDescriptor CreateWorkflowPortDescriptor(ContentObjectPropertyDescriptor source, PortDirection direction, AllowedPortModes allowedPortModes, string category, string identifier = null)
		{
			return CreateWorkflowPortDescriptor(source.Type, identifier ?? source.Identifier, source.DisplayName, direction, allowedPortModes, category);
		}

		public static DataPortDescriptor CreateWorkflowPortDescriptor(ContentObjectPropertyType type, string identifier, string displayName, PortDirection direction, AllowedPortModes allowedPortModes, string category)
		{
			// Checks run in order and the first match wins. The generic-enum test comes after all
			// scalar types, so a scalar type never reaches it.
			if ((type == AngleProperty.Type) || (type == DoubleProperty.Type))
			{
				return new DoublePortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type == BoolProperty.Type)
			{
				return new BoolPortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type == ByteProperty.Type)
			{
				//NOTE: We use Int64 for byte on purpose. There are no 8-bit types for Workflow presently
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type == FloatProperty.Type)
			{
				return new DoublePortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type == IntProperty.Type)
			{
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type == LongProperty.Type)
			{
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type == StringProperty.Type)
			{
				return new StringPortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
			}
			else if (type.GetType().IsGenericType)
			{
				// For a generic property type such as one parameterised by an enum, the first
				// generic argument of its runtime class decides the mapping; enums are carried as
				// Int64 ports.
				Type subType = type.GetType().GetGenericArguments().First();
				if (subType.IsEnum)
				{
					return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
				}
			}

			// Every unmapped type, including generic ones whose argument is not an enum, ends
			// here, so this method never returns null.
			return new ObjectPortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
		}

		//
		// Private
		//

		private static BlockPropertyDescriptor InternallyCreateWorkflowBlockPropertyDescriptor(ContentObjectPropertyDescriptor descriptor, ContentObjectPropertyType type, string identifier, string displayName, WorkflowPropertyAccess access, string description, string category)
		{
			if ((type == AngleProperty.Type) || (type == DoubleProperty.Type))
			{
				// The source descriptor must be a ContentObjectPropertyDescriptor<double, double>
				// for both Angle and Double types, otherwise the cast throws InvalidCastException.
				double initialValue = (descriptor != null) ? ((ContentObjectPropertyDescriptor<double, double>)descriptor).InitialValue : 0;
				return new DoubleBlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type == BoolProperty.Type)
			{
				// The && short-circuits, so with no descriptor the initial value is false and the
				// cast is never attempted.
				bool initialValue = (descriptor != null) && ((ContentObjectPropertyDescriptor<bool, bool>)descriptor).InitialValue;
				return new BoolBlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type == ByteProperty.Type)
			{
				//NOTE: We use Int64 for byte on purpose. There are no 8-bit types for Workflow presently
				byte initialValue = (descriptor != null) ? ((ContentObjectPropertyDescriptor<byte, byte>)descriptor).InitialValue : (byte)0;
				// The byte initial value widens implicitly to the Int64 descriptor's value, for
				// example 200 stays 200.
				return new Int64BlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type == FloatProperty.Type)
			{
				float initialValue = (descriptor != null) ? ((ContentObjectPropertyDescriptor<float, float>)descriptor).InitialValue : 0;
				// The float widens to double, so a float initial value of 0.1f arrives as the
				// double nearest that float, not as exactly 0.1.
				return new DoubleBlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type == IntProperty.Type)
			{
				int initialValue = (descriptor != null) ? ((ContentObjectPropertyDescriptor<int, int>)descriptor).InitialValue : 0;
				return new Int64BlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type == LongProperty.Type)
			{
				long initialValue = (descriptor != null) ? ((ContentObjectPropertyDescriptor<long, long>)descriptor).InitialValue : 0;
				return new Int64BlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type == StringProperty.Type)
			{
				string initialValue = (descriptor != null) ? ((ContentObjectPropertyDescriptor<string, string>)descriptor).InitialValue : null;
				return new StringBlockPropertyDescriptor(identifier, displayName, initialValue, access, description, category);
			}
			else if (type.GetType().IsGenericType)
			{
				Type subType = type.GetType().GetGenericArguments().First();
				if (subType.IsEnum)
				{
					// Builds the closed type EnumBlockPropertyDescriptor<subType> at runtime.
					// GetGenericTypeDefinition on the already-open
					// typeof(EnumBlockPropertyDescriptor<>) returns that same open type.
					Type t = typeof(EnumBlockPropertyDescriptor<>).GetGenericTypeDefinition().MakeGenericType(subType);
					// With a descriptor, InitialValue is read by reflection by name, and a
					// descriptor without such a property yields null through ?.; without one,
					// Activator.CreateInstance on the enum gives its zero value.
					object initialValue = (descriptor != null) ? descriptor.GetType().GetProperty("InitialValue")?.GetValue(descriptor) : Activator.CreateInstance(subType);
					// The constructor is chosen at runtime from these six arguments, so its
					// parameter list must accept them in this order.
					return (BlockPropertyDescriptor)Activator.CreateInstance(t, identifier, displayName, initialValue, access, description, category);
				}
			}

			// Unlike the port path, unmapped types give null here, and callers must check for it.
			return null;
		}
	}
}
