/*
 * Extends IEffect with updates of target positions and size, using a contravariant position type.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
    public interface IPositionDependentEffect<in TPositiontype> : IEffect
    {
        void UpdateTargetPositions(TPositiontype[] positions);
        void UpdateSize(TPositiontype size);
    }
}
