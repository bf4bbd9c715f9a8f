/*
 * Binds the scene-to-position mapping engine to 2D positions (Vector2D) while the value type stays
 * generic; map building, invalidation and buffer filling all run in FunctionSceneEffectEngine.
 */
using System;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.FunctionSceneEffects
{
	/// <summary>
	/// Function scene effect engine for 2D positions.
	/// </summary>
	/// <typeparam name="TValueType">The type of value.</typeparam>
	internal sealed partial class FunctionSceneEffect2DEngine<TValueType> : FunctionSceneEffectEngine<Vector2D, TValueType>
	{
		/// <summary>
		/// Forwards every argument unchanged to the base constructor and adds no state of its own.
		/// </summary>
		public FunctionSceneEffect2DEngine(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator) : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
		{ }
	}
}
