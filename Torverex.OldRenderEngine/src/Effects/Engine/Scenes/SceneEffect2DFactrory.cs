using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.Scenes
{
	/// <summary>
	/// Creates <see cref="SceneEffect2DImpl{TValueType}"/> instances of the manufactured scene effect type.
	/// </summary>
	public sealed class SceneEffect2DFactrory<TValueType> : EffectFactory<TValueType>
	{
		public SceneEffect2DFactrory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
			: base(type, bufferManager)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new SceneEffect2DImpl<TValueType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
		}
	}
}
