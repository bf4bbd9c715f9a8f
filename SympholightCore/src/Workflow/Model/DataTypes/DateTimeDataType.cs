/*
 * Defines the DateTime block data type as one shared instance. It builds design-time and runtime
 * ports and properties for DateTime values, which are serialized through DateTimeSerializer.
 * CreateSuitableDescriptor rebuilds another property's descriptor as a DateTime descriptor,
 * keeping its identifier, display name, access, description, category, attributes and alternative
 * data types.
 */
using System;
using System.Globalization;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class DateTimeDataType : ValueTypeBlockDataType<DateTime>
	{
		/// <summary>
		/// The factories and CreateSuitableDescriptor all refer to this one instance, which is
		/// removed from the alternatives set.
		/// </summary>
		public static DateTimeDataType Instance = new DateTimeDataType();

		DateTimeDataType() : base("DateTime", false, DateTimeSerializer.Instance) { }
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<DateTime, DateTime>)description;
			return new DateTimeDesignTimeBlockProperty(d, owner, d.InitialValue);
		}
		/// <summary>
		/// No source type is reported as convertible, although DoConvert would read any
		/// IConvertible value with the invariant culture.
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
			return new DateTimeRuntimeBlockProperty(owner, d, d.InitialValue);
		}
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			// The alternatives start from the source's DataTypes, or an empty set when that is
			// null. This type is dropped and the source's current type is added, so a property
			// switched from Double keeps Double selectable. The HashSet drops duplicates.
			var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
			availableTypes.Remove(Instance);
			availableTypes.Add(source.Type);

			// The starting value is the current local time, given to Limit together with the
			// range's bounds when a range attribute exists. The bounds are unboxed with
			// (DateTime), so they must hold DateTime values.
			var initialValue = DateTime.Now;
			var rangeAttribute = (BlockPropertyValueRangeAttribute)source.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
			if (rangeAttribute != null)
			{
				initialValue = Limit(initialValue, (DateTime)rangeAttribute.Min, (DateTime)rangeAttribute.Max);
			}

			var result = new DateTimeBlockPropertyDescriptor(source.Identifier, source.DisplayName, initialValue, source.Access, source.Description, source.Category, availableTypes.ToArray());
			// Attributes are copied after construction, so the range attribute read above carries
			// over too.
			result.SetAttributes(source.GetAttributes());

			return result;
		}
	}
}
