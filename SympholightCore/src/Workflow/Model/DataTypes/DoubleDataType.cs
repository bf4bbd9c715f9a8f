/*
 * Defines the shared Double block data type for ports and properties holding double values,
 * serialized by DoubleSerializer. It converts from long, int, float, DateTime and string, turning
 * a DateTime into whole milliseconds. CreateSuitableDescriptor rebuilds another property's
 * descriptor as a double descriptor that starts at zero.
 */
using System;
using System.Globalization;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class DoubleDataType : ValueTypeBlockDataType<double>
	{
		/// <summary>
		/// This shared instance is used by the factories and is excluded from the alternatives in
		/// CreateSuitableDescriptor.
		/// </summary>
		public static DoubleDataType Instance = new DoubleDataType();

		DoubleDataType() : base("Double", true, DoubleSerializer.Instance) { }
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<double, double>)description;
			return new DoubleDesignTimeBlockProperty(d, owner, d.InitialValue);
		}
		protected override bool CheckCanConvert(Type from)
		{
			return (from == typeof(long) || from == typeof(int) || from == typeof(float) || from == typeof(DateTime) || from == typeof(string));
		}
		protected override double DoConvert<TOtherType>(TOtherType other)
		{
			if (other is DateTime)
			{
				// The value is boxed first because a generic TOtherType can't be cast straight to
				// DateTime.
				object otherObject = other;
				return System.Convert.ToDouble(((DateTime)otherObject).Ticks / TimeSpan.TicksPerMillisecond);
			}
			// The invariant culture makes string input machine-independent: "1.5" reads as 1.5
			// even where a comma is the decimal separator.
			return System.Convert.ToDouble(other, CultureInfo.InvariantCulture);
		}
		public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
		{
			return new RuntimeDataPort<double>(owner, (DataPortDescriptor)description, this, attributes);
		}
		public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<double, double>)description;
			return new DoubleRuntimeBlockProperty(owner, d, d.InitialValue);
		}
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
			availableTypes.Remove(Instance);
			availableTypes.Add(source.Type);

			// The starting value is 0.0, passed through Limit when a range exists.
			var initialValue = 0.0;
			var rangeAttribute = (BlockPropertyValueRangeAttribute)source.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
			DoubleBlockPropertyDescriptor result;
			if (rangeAttribute != null)
			{
				var min = System.Convert.ToDouble(rangeAttribute.Min);
				var max = System.Convert.ToDouble(rangeAttribute.Max);
				initialValue = Limit(initialValue, min, max);

				result = new DoubleBlockPropertyDescriptor(source.Identifier, source.DisplayName, initialValue, source.Access, source.Description, source.Category, availableTypes.ToArray());
			}
			else
			{
				result = new DoubleBlockPropertyDescriptor(source.Identifier, source.DisplayName, initialValue, source.Access, source.Description, source.Category, availableTypes.ToArray());
			}
			// The source's attributes, including any range, are copied onto the new descriptor.
			result.SetAttributes(source.GetAttributes());

			return result;
		}
	}
}
