/*
 * Periodic timer contract with a settable Period, Start returning a bool, Stop and a Tick event.
 */
namespace Torverex.Base.Timing
{
    public interface ITimer
    {
        int Period { get; set; }
        bool IsRunning { get; }
        bool Start();
        void Stop();
        event System.EventHandler Tick;
    }
}
