/*
 * Declares the runtime object for the screen blend type. An internal factory bound to the model
 * Type creates it from an owner, id and design-time identifier, and the partial class implements
 * the HDR intensity blend interface.
 */
#region Using Directives
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

#endregion

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
	internal sealed class ScreenIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal ScreenIntensityBlendMethodImplFactory()
			: base(ScreenIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new ScreenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed partial class ScreenIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		/// <summary>
		/// The model Type is named by a partly qualified path, unlike the names the other files
		/// bring in through using directives.
		/// </summary>
		public ScreenIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, Content.Model.IntensityEffects.BlendMethods.ScreenIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new ScreenIntensityBlendMethodImplFactory();
	}
}
