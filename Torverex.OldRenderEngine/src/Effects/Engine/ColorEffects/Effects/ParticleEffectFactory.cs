/*
 * Creates ParticleEffect instances, giving each the colour buffer manager held by the base class
 * plus the int and double buffer managers supplied once at construction.
 */
using System;

using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.MediaLibrary;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
	public sealed class ParticleEffectFactory : EffectFactory<ProPhotoColor>
	{
		#region constructors
		public ParticleEffectFactory(IValueBufferManager<ProPhotoColor> colorBufferManager, IValueBufferManager<int> intBufferManager, IValueBufferManager<double> doubleBufferManager) : base(Torverex.Content.Model.ColorEffects.Effects.ParticleEffect.Type, colorBufferManager)
		{
			// Null colour or int managers are rejected, while a null double manager is accepted
			// and passed on unchanged.
			if (colorBufferManager == null)
			{
				throw new ArgumentNullException(A.UWD.K(8246));
			}
			if (intBufferManager == null)
			{
				throw new ArgumentNullException(A.UWD.K(8283));
			}
			this.intBufferManager = intBufferManager;
			this.doubleBufferManager = doubleBufferManager;
		}
		#endregion // constructors

		#region create instance
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			// Each call builds a new instance that shares this factory's three buffer managers.
			return new ParticleEffect(owner, id, BufferManager, intBufferManager, doubleBufferManager, designTimeObjectIdentificator);
		}
		#endregion // create instance

		#region fields
		private readonly IValueBufferManager<double> doubleBufferManager;
		private readonly IValueBufferManager<int> intBufferManager;
		#endregion // fields
	}
}
