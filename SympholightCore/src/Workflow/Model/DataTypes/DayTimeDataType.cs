/*
 * Mirrors the DateTime data type, but is registered as "DayTime", serializes through
 * DayTimeSerializer, and builds DayTime properties and descriptors. Values remain plain DateTime.
 * CreateSuitableDescriptor converts another property's descriptor into a DayTime one, keeping its
 * identity, attributes and alternative data types.
 */
using System;
using System.Globalization;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class DayTimeDataType : ValueTypeBlockDataType<DateTime>
	{
		/// <summary>
		/// This shared instance is what every factory refers to and what CreateSuitableDescriptor
		/// removes from the alternatives.
		/// </summary>
		public static DayTimeDataType Instance = new DayTimeDataType();

		DayTimeDataType() : base("DayTime", false, DayTimeSerializer.Instance) { }
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<DateTime, DateTime>)description;
			return new DayTimeDesignTimeBlockProperty(d, owner, d.InitialValue);
		}
		/// <summary>
		/// No source type is reported as convertible, so DoConvert's invariant-culture DateTime
		/// conversion is not advertised to callers.
		/// </summary>
		protected override bool CheckCanConvert(Type from)
		{
			return false;
		}
		protected override DateTime DoConvert<TOtherType>(TOtherType other)
		{
			return System.Convert.ToDateTime(other, CultureInfo.InvariantCulture);
		}
		public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
		{
			return new RuntimeDataPort<DateTime>(owner, (DataPortDescriptor)description, this, attributes);
		}
		public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<DateTime, DateTime>)description;
			return new DayTimeRuntimeBlockProperty(owner, d, d.InitialValue);
		}
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			// The alternatives are built from the source's DataTypes (empty when null), minus
			// DayTime, plus the source's current type. For example, {DateTime, DayTime} on a
			// DateTime property becomes {DateTime}.
			var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
			availableTypes.Remove(Instance);
			availableTypes.Add(source.Type);

			// The starting value is the current local time, passed to Limit with the range
			// attribute's Min and Max unboxed as DateTime. A range holding any other type makes
			// those casts throw.
			var initialValue = DateTime.Now;
			var rangeAttribute = (BlockPropertyValueRangeAttribute)source.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
			if (rangeAttribute != null)
			{
				initialValue = Limit(initialValue, (DateTime)rangeAttribute.Min, (DateTime)rangeAttribute.Max);
			}

			var result = new DayTimeBlockPropertyDescriptor(source.Identifier, source.DisplayName, initialValue, source.Access, source.Description, source.Category, availableTypes.ToArray());
			// Attributes are copied after construction, so the new descriptor keeps the source's
			// range and other attributes.
			result.SetAttributes(source.GetAttributes());

			return result;
		}
	}
}
