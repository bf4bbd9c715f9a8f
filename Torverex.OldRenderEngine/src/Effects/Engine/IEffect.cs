/*
 * Base effect contract giving a content type, preparation for a position and length, and an
 * after-update hook.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
    public interface IEffect : IRuntimeContentObject
    {
        ContentObjectType Type { get; }

        void Prepare(long position, long length);
        void AfterUpdate();
    }
}
