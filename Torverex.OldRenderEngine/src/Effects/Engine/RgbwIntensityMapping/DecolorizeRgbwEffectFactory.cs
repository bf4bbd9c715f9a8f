/*
 * Creates DecolorizeRgbwEffectImpl instances for HdrIntensity buffers, and each CreateInstance
 * call returns a new object with TPositionType passed through unchanged.
 */
using System;
using System.Runtime.CompilerServices;

using Torverex.Content.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping
{
	/// <summary>
	/// Factory object for the <see cref="DecolorizeRgbwEffectImpl{TPositiontype}"/> class.
	/// </summary>
	/// <typeparam name="TPositionType">Input format for the effect system.</typeparam>
	public class DecolorizeRgbwEffectFactory<TPositionType> : EffectFactory<HdrIntensity>
	{
		public DecolorizeRgbwEffectFactory(ContentObjectType manufacturedType, IValueBufferManager<HdrIntensity> bufferManager) : base(manufacturedType, bufferManager)
		{}

		/// <summary>
		/// Owner, id and design-time identifier come from the caller, while the manufactured type
		/// and buffer manager are shared by every instance this factory makes.
		/// </summary>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new DecolorizeRgbwEffectImpl<TPositionType>(owner, this.ManufacturedType, id, base.BufferManager, designTimeObjectIdentificator);
		}
	}
}
