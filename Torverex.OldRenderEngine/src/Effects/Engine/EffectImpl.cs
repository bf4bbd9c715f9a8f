/*
 * Base runtime effect with no nested effect: Prepare and AfterUpdate do nothing unless a subclass
 * overrides them, and IEffect.Type forwards to the content object's Type.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal abstract class EffectImpl : RuntimeContentObject, IEffect, IRuntimeContentObject
	{
		protected EffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{
		}

		public virtual void Prepare(long time, long length)
		{
		}

		public virtual void AfterUpdate()
		{
		}

		Torverex.Content.Model.ContentObjectType IEffect.Type
		{
			get
			{
				return Type;
			}
		}
	}
}
