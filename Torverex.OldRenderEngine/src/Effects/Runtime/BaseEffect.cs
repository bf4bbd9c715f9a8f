/*
 * Abstract runtime effect that gives Prepare and AfterUpdate empty defaults for derived effects to
 * override.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Runtime
{
	internal abstract class BaseEffect : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IEffect
	{
		protected BaseEffect(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{
		}

		public virtual void Prepare(long time, long length)
		{
		}

		public virtual void AfterUpdate()
		{
		}

		/// <summary>
		/// Explicit interface member returning the content object's own Type.
		/// </summary>
		ContentObjectType Torverex.OldRenderEngine.Effects.Engine.IEffect.Type
		{
			get { return base.Type; }
		}
	}
}
