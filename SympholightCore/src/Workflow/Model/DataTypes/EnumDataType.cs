/*
 * Defines a generic block data type for an enum type, with one shared instance per enum, named
 * after the enum type and serialized through EnumSerializer. It builds ports and properties for
 * that enum and refuses conversion from any other type. CreateSuitableDescriptor rebuilds a
 * descriptor for the enum that starts at the enum's default value.
 */
using System;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class EnumDataType<TEnumType> : ValueTypeBlockDataType<TEnumType> where TEnumType : struct, IConvertible
	{
		/// <summary>
		/// Built when the class is first initialized for a given enum, so a non-enum argument
		/// surfaces as a TypeInitializationException wrapping the ArgumentException.
		/// </summary>
		public static EnumDataType<TEnumType> Instance = new EnumDataType<TEnumType>();

		EnumDataType() : base(typeof(TEnumType).Name, false, EnumSerializer<TEnumType>.Instance)
		{
			// The constraint struct, IConvertible also admits types such as int, which is why
			// IsEnum is checked at run time.
			if (!typeof(TEnumType).IsEnum) throw new ArgumentException("TEnumType must be an enumerated type");
		}
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (EnumBlockPropertyDescriptor<TEnumType>)description;
			return new EnumDesignTimeBlockProperty<TEnumType>(d, owner, d.InitialValue);
		}
		/// <summary>
		/// Conversions are refused: the check reports false and DoConvert throws.
		/// </summary>
		protected override bool CheckCanConvert(Type from)
		{
			return false;
		}
		protected override TEnumType DoConvert<TOtherType>(TOtherType other)
		{
			throw new InvalidOperationException();
		}
		public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
		{
			return new RuntimeDataPort<TEnumType>(owner, (DataPortDescriptor)description, this, attributes);
		}
		public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (EnumBlockPropertyDescriptor<TEnumType>)description;
			return new EnumRuntimeBlockProperty<TEnumType>(owner, d, d.InitialValue);
		}
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			// The alternatives come from the source's DataTypes (empty when null), minus this
			// enum's type, plus the source's current type.
			var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
			availableTypes.Remove(Instance);
			availableTypes.Add(source.Type);

			// default(TEnumType) is the value whose underlying number is zero, which need not be a
			// named member of the enum.
			var result = new EnumBlockPropertyDescriptor<TEnumType>(source.Identifier, source.DisplayName, default(TEnumType), source.Access, source.Description, source.Category, availableTypes.ToArray());
			result.SetAttributes(source.GetAttributes());

			return result;
		}
	}
}
