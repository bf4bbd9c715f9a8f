using System;
using System.Runtime.CompilerServices;

using Torverex.Content.Model;
using Torverex.Content.Model.Maps;
using Torverex.Content.Model.MappingEffects;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine.Maps;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Usages.Engine.Detail.Positions2D;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping
{
	/// <summary>
	/// Factory object for the <see cref="DecolorizeRgbwEffect{TPositionType}"/> class.
	/// </summary>
	/// <typeparam name="TPositionType">Input format for the effect system.</typeparam>
	public class DecolorizeRgbwEffectFactory<TPositionType> : EffectFactory<HdrIntensity>
	{
		public DecolorizeRgbwEffectFactory(ContentObjectType manufacturedType, IValueBufferManager<HdrIntensity> bufferManager) : base(manufacturedType, bufferManager)
		{}

		/// <summary>
		/// Every instance shares the factory's buffer manager.
		/// </summary>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new DecolorizeRgbwEffect<TPositionType>(owner, this.ManufacturedType, id, base.BufferManager, designTimeObjectIdentificator);
		}
	}
}
