using System.Net;
using log4net;
using Torverex.Base.Net;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.Devices.Net;

/// <summary>
/// Managed UDP scheduler: datagrams wait in a queue ordered by their earliest send time and a
/// thread of its own sends each once it is due through a <see cref="NativeUdpClient"/>. A datagram
/// sent after its latest time counts in <see cref="LateDatagrams"/>; sendDirect datagrams go out
/// at once on the caller's thread. Times are <see cref="HighResolutionCounter"/> microseconds.
/// </summary>
public sealed class UdpSchedulerInternal : IUdpScheduler
{
    private readonly object _queueLock = new();
    private readonly List<Entry> _queue = new();
    private readonly NativeUdpClient _client;
    private readonly int _maxBlockSize;
    private readonly string _name;
    private readonly ILog _log = LogManager.GetLogger("ENet.Management.UdpScheduler", "Torverex.Log");
    private Thread? _thread;
    private bool _active;
    private int _lateDatagrams;

    /// <param name="client">Client the datagrams are sent through; the caller keeps owning it.</param>
    /// <param name="maxBlockSize">Largest datagram accepted, in bytes.</param>
    /// <param name="name">Name of the send thread.</param>
    public UdpSchedulerInternal(NativeUdpClient client, int maxBlockSize, string name)
    {
        _client = client;
        _maxBlockSize = maxBlockSize;
        _name = name;
    }

    public int LateDatagrams => _lateDatagrams;

    /// <summary>
    /// Setting true starts the send thread; setting false stops it and drops the queued
    /// datagrams.
    /// </summary>
    public bool Active
    {
        get
        {
            lock (_queueLock)
                return _active;
        }

        set
        {
            Thread? stopped = null;
            lock (_queueLock)
            {
                if (_active == value)
                    return;
                _active = value;
                if (value)
                {
                    _thread = new Thread(SendLoop) { Name = _name, IsBackground = true };
                    _thread.Start();
                }
                else
                {
                    stopped = _thread;
                    _thread = null;
                    foreach (Entry entry in _queue)
                        entry.Data.Release();
                    _queue.Clear();
                    Monitor.PulseAll(_queueLock);
                }
            }

            if (stopped != null && stopped != Thread.CurrentThread)
                stopped.Join(5000);
        }
    }

    /// <summary>
    /// Queues data for destination, to be sent between earliest and latest. Returns false when
    /// the scheduler is inactive or the datagram is empty or larger than the block size.
    /// </summary>
    public bool Add(IPEndPoint destination, IValueBuffer<byte> data, long earliest, long latest, bool sendDirect)
    {
        if (data == null || data.Length <= 0 || data.Length > _maxBlockSize)
            return false;

        if (sendDirect)
        {
            if (!Active)
                return false;
            return Send(destination, data.Data, data.Length, latest);
        }

        lock (_queueLock)
        {
            if (!_active)
                return false;
            data.AddReference();
            var entry = new Entry(destination, data, earliest, latest);
            int index = _queue.FindIndex(e => e.Earliest > earliest);
            _queue.Insert(index < 0 ? _queue.Count : index, entry);
            Monitor.PulseAll(_queueLock);
        }

        return true;
    }

    private bool Send(IPEndPoint destination, byte[] data, int length, long latest)
    {
        try
        {
            bool sent = _client.Send(data, length, destination) == length;
            if (HighResolutionCounter.Microseconds > latest)
                Interlocked.Increment(ref _lateDatagrams);
            return sent;
        }
        catch (System.Net.Sockets.SocketException e)
        {
            _log.Debug($"Sending {length} bytes to {destination} failed: {e.Message}");
            return false;
        }
    }

    private void SendLoop()
    {
        while (true)
        {
            Entry? due = null;
            lock (_queueLock)
            {
                if (!_active || _thread != Thread.CurrentThread)
                    return;
                if (_queue.Count == 0)
                {
                    Monitor.Wait(_queueLock, 100);
                    continue;
                }

                long wait = _queue[0].Earliest - HighResolutionCounter.Microseconds;
                if (wait > 0)
                {
                    Monitor.Wait(_queueLock, (int)Math.Min(100, Math.Max(1, wait / 1000)));
                    continue;
                }

                due = _queue[0];
                _queue.RemoveAt(0);
            }

            Send(due.Destination, due.Data.Data, due.Data.Length, due.Latest);
            due.Data.Release();
        }
    }

    private sealed record Entry(IPEndPoint Destination, IValueBuffer<byte> Data, long Earliest, long Latest);
}
