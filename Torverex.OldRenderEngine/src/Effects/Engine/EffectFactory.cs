/*
 * Base factory for effect content objects that holds one value-buffer manager, typed by the
 * effect's value type, set at construction and exposed read-only.
 */
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	public abstract class EffectFactory<TValueType> : ContentObjectFactory
	{
		private readonly IValueBufferManager<TValueType> m_bufferManager;

		protected EffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager) : base(type)
		{
			m_bufferManager = bufferManager;
		}

		public IValueBufferManager<TValueType> BufferManager
		{
			get { return m_bufferManager; }
		}

	}
}
