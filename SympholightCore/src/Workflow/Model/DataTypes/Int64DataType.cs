/*
 * Defines the shared Int64 block data type for ports and properties holding long values,
 * serialized by LongSerializer. It converts from int, float, double, DateTime, string and any
 * enum, turning a DateTime into whole milliseconds. CreateSuitableDescriptor rebuilds another
 * property's descriptor as an Int64 descriptor starting at zero.
 */
using System;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class Int64DataType : ValueTypeBlockDataType<Int64>
	{
		/// <summary>
		/// The single instance used by the factories and excluded from the alternatives in
		/// CreateSuitableDescriptor.
		/// </summary>
		public static Int64DataType Instance = new Int64DataType();

		Int64DataType() : base("Int64", true, LongSerializer.Instance) { }
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<Int64, Int64>)description;
			return new Int64DesignTimeBlockProperty(d, owner, d.InitialValue);
		}
		protected override bool CheckCanConvert(Type otherType)
		{
			// Enum types are matched by their BaseType being Enum.
			return (otherType == typeof(int) || otherType == typeof(float) || otherType == typeof(double) || otherType == typeof(DateTime) || otherType.BaseType == typeof(Enum) || otherType == typeof(string));
		}
		protected override Int64 DoConvert<TOtherType>(TOtherType other)
		{
			if (other is DateTime)
			{
				object otherObject = other;
				// Ticks over TicksPerMillisecond (10,000) in long division drops the remainder, so
				// 25,000 ticks give 2.
				return System.Convert.ToInt64(((DateTime)otherObject).Ticks / TimeSpan.TicksPerMillisecond);
			}
			// Convert.ToInt64 rounds floating values to the nearest integer with ties to even, so
			// 2.5 gives 2 and 3.5 gives 4. Values outside the long range throw OverflowException.
			// Enums yield their underlying value.
			return System.Convert.ToInt64(other);
		}
		public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
		{
			return new RuntimeDataPort<Int64>(owner, (DataPortDescriptor)description, this, attributes);
		}
		public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<Int64, Int64>)description;
			return new Int64RuntimeBlockProperty(owner, d, d.InitialValue);
		}
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
			availableTypes.Remove(Instance);
			availableTypes.Add(source.Type);

			// The starting value is 0, passed through Limit when a range exists. The bounds are
			// unboxed with (long), so they must hold long values; a boxed int makes the cast
			// throw.
			var initialValue = 0L;
			var rangeAttribute = (BlockPropertyValueRangeAttribute)source.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
			if (rangeAttribute != null)
			{
				initialValue = Limit(initialValue, (long)rangeAttribute.Min, (long)rangeAttribute.Max);
			}

			var result = new Int64BlockPropertyDescriptor(source.Identifier, source.DisplayName, initialValue, source.Access, source.Description, source.Category, availableTypes.ToArray());
			// Attributes are copied after construction, so the range attribute read above stays on
			// the new descriptor.
			result.SetAttributes(source.GetAttributes());

			return result;
		}
	}
}
