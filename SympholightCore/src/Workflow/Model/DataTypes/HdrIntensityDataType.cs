/*
 * Defines the shared HdrIntensity block data type for ports and properties holding HdrIntensity
 * values, serialized through HdrIntensitySerializer. It refuses conversion from any other type.
 * CreateSuitableDescriptor rebuilds another property's descriptor as an HdrIntensity descriptor
 * starting at HdrIntensity.None.
 */
using System;
using System.Linq;
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class HdrIntensityDataType : ValueTypeBlockDataType<HdrIntensity>
	{
		/// <summary>
		/// This shared instance is referenced by the factories and removed from the alternatives
		/// set when descriptors are rebuilt.
		/// </summary>
		public static HdrIntensityDataType Instance = new HdrIntensityDataType();

		HdrIntensityDataType() : base("HdrIntensity", false, HdrIntensitySerializer.Instance) { }
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<HdrIntensity, HdrIntensity>)description;
			return new HdrIntensityDesignTimeBlockProperty(d, owner, d.InitialValue);
		}
		/// <summary>
		/// No conversions: the check reports false and DoConvert throws.
		/// </summary>
		protected override bool CheckCanConvert(Type from)
		{
			return false;
		}
		protected override HdrIntensity DoConvert<TOtherType>(TOtherType other)
		{
			throw new InvalidOperationException();
		}
		public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
		{
			return new RuntimeDataPort<HdrIntensity>(owner, (DataPortDescriptor)description, this, attributes);
		}
		public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (BlockPropertyDescriptor<HdrIntensity, HdrIntensity>)description;
			return new HdrIntensityRuntimeBlockProperty(owner, d, d.InitialValue);
		}
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			// The alternatives start from the source's DataTypes (empty when null); this type is
			// dropped and the source's current type is added.
			var availableTypes = (source.DataTypes != null ? new System.Collections.Generic.HashSet<IBlockDataType>(source.DataTypes) : new System.Collections.Generic.HashSet<IBlockDataType>());
			availableTypes.Remove(Instance);
			availableTypes.Add(source.Type);

			// The starting value is always HdrIntensity.None, since no range attribute is read
			// here, though all attributes are still copied below.
			var result = new HdrIntensityBlockPropertyDescriptor(source.Identifier, source.DisplayName, HdrIntensity.None, source.Access, source.Description, source.Category, availableTypes.ToArray());
			result.SetAttributes(source.GetAttributes());

			return result;
		}
	}
}
