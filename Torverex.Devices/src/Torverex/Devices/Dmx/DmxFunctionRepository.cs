/*
 * Drives every registered DMX output device from one shared high-resolution timer: each tick reads
 * HighResolutionCounter.Microseconds once and passes that timestamp to ProcessNextTick on each
 * device in order. The base repository's change hooks coordinate with ticks. Before a change, the
 * hook waits for any running tick to finish. After it, the hook starts or stops the timer
 * according to the device count and bumps SetupIndex.
 */
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Timing;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torverex.Devices.Dmx;

[SingletonService(typeof(FunctionRepository))]
public sealed class DmxFunctionRepository : FunctionRepository<IDmxOutputDevice>, IDisposable
{
    public const int DmxUniverseBufferLength = 3072;
    private readonly IHighResolutionTimer _timer;
    /// <summary>
    /// Raised for the span of a tick's device loop and read by the thread making a change, hence
    /// volatile.
    /// </summary>
    private volatile bool _inTimerCallback;
    private bool _isDisposed;
    private int _setupIndex;

    public DmxFunctionRepository(IHighResolutionTimer timer)
    {
        _timer = timer;
        _timer.Period = 1;
        _timer.Tick += HandleTimerTick;
    }

    public int SetupIndex => _setupIndex;

    /// <summary>
    /// 處理計時器事件回呼
    /// </summary>
    private void HandleTimerTick(object? sender, EventArgs e)
    {
        if (IsChanging)
            return;
        // The flag is raised before the second IsChanging check, so a change that begins after the
        // first check is caught here; past that check, OnBeforeItemChange spins until the flag
        // drops.
        _inTimerCallback = true;

        // Double-checked
        if (IsChanging)
        {
            _inTimerCallback = false;
            return;
        }

        long timestamp = HighResolutionCounter.Microseconds;
        for (int i = 0, l = Objects.Count; i < l; i++)
            Objects[i].ProcessNextTick(timestamp);

        _inTimerCallback = false;
    }

    public void Dispose()
    {
        _isDisposed = true;
    }

    public void IncrementSetupIndex()
    {
        Interlocked.Increment(ref _setupIndex);
    }

    protected override void OnBeforeItemChange()
    {
        if (_isDisposed)
            return;

        var spin = new SpinWait();
        while (_inTimerCallback)
            spin.SpinOnce();
    }

    protected override void OnAfterItemChange(int objectsCount)
    {
        if (_isDisposed)
            return;

        // Example: the first device added starts the timer, removing the last one stops it, and a
        // count above zero with the timer running leaves it as is.
        if (objectsCount > 0 && !_timer.IsRunning)
            _timer.Start();
        else if (objectsCount == 0)
            _timer.Stop();
        // Bumped after every change, as well as by IncrementSetupIndex, so a changed value shows
        // the device setup was altered.
        Interlocked.Increment(ref _setupIndex);
    }
}
