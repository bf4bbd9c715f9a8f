/*
 * Holds two wait handles for a worker loop: an auto-reset event meaning a command was added and a
 * manual-reset event asking the loop to exit. EventArray exposes both so a single
 * WaitHandle.WaitAny can wait on them together.
 */
namespace Torverex.Devices.Interfaces.Modbus.Management
{
  using System;
  using System.Threading;

  internal sealed class SyncEvents : IDisposable
  {
    private bool _isDisposed;

    public SyncEvents()
    {
      this.EventArray = new EventWaitHandle[2];
      this.CommandAddedEvent = new AutoResetEvent(false);
      // Manual reset keeps the exit signal set for every waiter until ResetAll.
      this.ExitTaskEvent = new ManualResetEvent(false);

      // This order fixes the WaitAny index: 0 means a command was added, 1 means exit.
      this.EventArray[0] = this.CommandAddedEvent;
      this.EventArray[1] = this.ExitTaskEvent;
    }


    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
      if (this._isDisposed)
      {
        return;
      }

      if (isDisposing)
      {
        // Closes and disposes both events through the array.
        foreach (EventWaitHandle waitHandle in this.EventArray)
        {
          waitHandle.Close();
          waitHandle.Dispose();
        }

      }

      this._isDisposed = true;
    }

    public EventWaitHandle[] EventArray { get; }
    public EventWaitHandle CommandAddedEvent { get; }
    public EventWaitHandle ExitTaskEvent { get; }

    public void ResetAll()
    {
      foreach (EventWaitHandle waitHandle in this.EventArray)
      {
        // Exceptions from Reset, such as on an already disposed handle, are swallowed so that each
        // handle is still tried.
        try {waitHandle.Reset(); }catch
        {
        }
      }
    }
  }
}
