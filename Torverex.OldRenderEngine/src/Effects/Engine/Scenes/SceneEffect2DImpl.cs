/*
 * Maps 2D target positions to scene functions by testing each position against a rectangle built
 * around each function's position and size.
 */
using System;
using Torverex.Content.Model;
using Torverex.Base.Data.Arrangement;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Scenes
{
  internal sealed class SceneEffect2DImpl<TValueType> : SceneEffectImpl<Vector2D, TValueType>
  {
    public SceneEffect2DImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
    }

    protected override bool GetChannelMapping(Vector2D[] positions, out int[] channelMapping)
    {
      channelMapping = null;

      // Returning false without a mapping lets the base class fall back to mapping by index.
      if (_contentScene?.FunctionPositions == null || _contentScene.FunctionSizes == null || _contentScene.FunctionPositions.Length != _contentScene.FunctionSizes.Length)
        return false;

      channelMapping = new int[positions.Length];
      for (int i = 0; i < positions.Length; i++)
        channelMapping[i] = -1;

      for (int i = 0; i < _contentScene.FunctionPositions.Length; i++)
      {
        // Built around the function position: for position (2,3) and size (2,2), the arguments are
        // 1, 4, 2, 2.
        var r = new Rect2D(
          _contentScene.FunctionPositions[i].X - _contentScene.FunctionSizes[i].X / 2.0,
          _contentScene.FunctionPositions[i].Y + _contentScene.FunctionSizes[i].Y / 2.0,
          _contentScene.FunctionSizes[i].X,
          _contentScene.FunctionSizes[i].Y);
        for (int j = 0; j < positions.Length; j++)
        {
          // A later function overwrites an earlier match, so where rectangles overlap the highest
          // index wins, and positions with no match keep -1.
          if (r.Contains(positions[j].X, positions[j].Y))
            channelMapping[j] = i;
        }
      }
      return true;
    }
  }
}
