/*
 * A unit of work exposing one parameterless Run method.
 */
namespace Torverex.OldRenderEngine.Engine.Core
{
    public interface ITask
    {
        void Run();
    }
}
