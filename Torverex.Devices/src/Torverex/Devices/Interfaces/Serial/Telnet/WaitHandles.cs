/*
 * Owns the two wait handles used by a worker loop: an auto-reset event for commands and a
 * manual-reset event for exit. Both are exposed together in EventArray.
 */
using System;
using System.Threading;

namespace Torverex.Devices.Interfaces.Serial.Telnet;

internal sealed class WaitHandles : IDisposable
{
	private bool _disposed;

	private readonly EventWaitHandle[] _eventArray;

	private readonly EventWaitHandle _commandAddedEvent;

	private readonly EventWaitHandle _exitTaskEvent;

	public EventWaitHandle[] EventArray => _eventArray;

	public EventWaitHandle CommandAddedEvent => _commandAddedEvent;

	public EventWaitHandle ExitTaskEvent => _exitTaskEvent;

	/// <summary>
	/// The auto-reset event clears itself after releasing one waiter, while the exit event stays
	/// signalled until Reset. The array order fixes the indexes: 0 is command-added and 1 is exit.
	/// </summary>
	public WaitHandles()
	{
		_eventArray = new EventWaitHandle[2];
		_commandAddedEvent = new AutoResetEvent(initialState: false);
		_exitTaskEvent = new ManualResetEvent(initialState: false);
		EventArray[0] = CommandAddedEvent;
		EventArray[1] = ExitTaskEvent;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The _disposed flag makes a second call do nothing. The handles are closed only when
	/// disposing is true.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (_disposed)
		{
			return;
		}
		if (disposing)
		{
			EventWaitHandle[] eventArray = EventArray;
			foreach (EventWaitHandle eventWaitHandle in eventArray)
			{
				eventWaitHandle.Close();
				eventWaitHandle.Dispose();
			}
		}
		_disposed = true;
	}

	/// <summary>
	/// Clears both events. An exception from one handle is swallowed so the other is still reset,
	/// for example an ObjectDisposedException after Dispose.
	/// </summary>
	public void Reset()
	{
		EventWaitHandle[] eventArray = EventArray;
		foreach (EventWaitHandle eventWaitHandle in eventArray)
		{
			try
			{
				eventWaitHandle.Reset();
			}
			catch
			{
			}
		}
	}
}
