using System;
using System.Diagnostics;
using System.Threading;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Timing;

/// <summary>
/// A periodic timer on a dedicated thread that sleeps in millisecond steps until each tick.
/// </summary>
[SingletonService(true, typeof(IHighResolutionTimer))]
internal sealed class HighResolutionTimer : IHighResolutionTimer, IDisposable {
    private readonly object _syncObject = new();
    private Thread? _thread;
    private volatile bool _isRunning;

    public int Period { get; set; } = 1;

    public bool IsRunning => _isRunning;

    public event EventHandler? Tick;

    public void Start() {
        lock (_syncObject) {
            if (_isRunning)
                return;

            _isRunning = true;
            _thread    = new Thread(Run) { Name = "High Resolution Timer", IsBackground = true, Priority = ThreadPriority.Highest };
            _thread.Start();
        }
    }

    public void Stop() {
        Thread? thread;

        lock (_syncObject) {
            _isRunning = false;
            thread     = _thread;
            _thread    = null;
        }

        if (thread != null && thread != Thread.CurrentThread)
            thread.Join();
    }

    public void Dispose() {
        Stop();
    }

    private void Run() {
        var  stopwatch = Stopwatch.StartNew();
        long nextTick  = Period * Stopwatch.Frequency / 1000;

        while (_isRunning) {
            long remaining = nextTick - stopwatch.ElapsedTicks;

            // sleeping in steps of a millisecond, not spinning, leaves the cores to the rest of the program
            if (remaining > 0) {
                Thread.Sleep(1);
                continue;
            }

            Tick?.Invoke(this, EventArgs.Empty);
            nextTick += Math.Max(1, Period) * Stopwatch.Frequency / 1000;

            // after a stall the timer goes on from now instead of catching up
            if (stopwatch.ElapsedTicks - nextTick > Stopwatch.Frequency)
                nextTick = stopwatch.ElapsedTicks;
        }
    }
}
