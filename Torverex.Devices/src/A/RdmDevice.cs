/*
 * Runs one background thread per device that polls its ports while sending is enabled. Ports sit
 * in a dictionary guarded by syncRoot, each paired with an IsRequesting flag. Enabling sending
 * sets every flag, and the worker calls J on flagged ports about every 10 ms. PortRequestCompleted
 * clears a flag and calls RdmManager.E once no enabled port is still requesting. A
 * ManualResetEvent gates sending and also wakes the worker when Stop ends it, and derived classes
 * supply response handling and extra cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace A;

/// <summary>Port with device.</summary>
internal abstract class RdmDevice : IDisposable
{
    /// <summary>
    /// Entries are keyed by PortId cast to int, so each id maps to one entry.
    /// </summary>
    private readonly Dictionary<int, RdmDevice.PortEntry> ports;
    private uint transactionNo;
    private Thread workerThread;
    private bool isRunning;
    private readonly object syncRoot;
    private bool disposed;
    private readonly Guid interfaceGuid;
    private readonly RFM rdmManager;
    private readonly ManualResetEvent sendingEnabled;

    /// <summary>Called when a response for a packet is received.</summary>
    /// <param name="rdmPacket">The rdm packet.</param>
    public abstract void OnResponseReceived(UPM rdmPacket);

    protected RdmDevice(Guid interfaceGuid, RFM rdmManager)
    {
        this.rdmManager = rdmManager;
        this.sendingEnabled = new ManualResetEvent(false);
        this.syncRoot = new object();
        this.interfaceGuid = interfaceGuid;
        this.ports = new Dictionary<int, RdmDevice.PortEntry>();
        // NextTransactionNo hands out 2147483647 first, then 2147483648, and so on. Past
        // 4294967295 it wraps to 0 in the default unchecked context.
        this.transactionNo = 2147483647U;
    }

    /// <summary>Releases unmanaged resources.</summary>
    public void Dispose()
    {
        if (this.disposed)
            return;
        this.disposed = true;
        // Stopping first ends the worker, so ports and the event are not disposed while it uses
        // them. DisposeCore runs last.
        this.Stop();
        lock (this.syncRoot)
        {
            foreach (RdmDevice.PortEntry portEntry in (IEnumerable<RdmDevice.PortEntry>) this.ports.Values)
                portEntry.Port.Dispose();
            this.ports.Clear();
        }
        this.sendingEnabled.Dispose();
        this.DisposeCore();
    }

    /// <summary>Releases unmanaged resources.</summary>
    protected abstract void DisposeCore();

    /// <summary>Get or set RDM device sending capability of port. When enabled the device is able to send RDM data to line.</summary>
    public bool IsSendingEnabled
    {
        // WaitOne(0) tests the event without blocking.
        get => !this.disposed && this.sendingEnabled.WaitOne(0);
        set
        {
            if (this.disposed)
                return;
            if (value)
            {
                // Flags are set before the event is signalled, so the first pass after waking
                // polls every port.
                lock (this.syncRoot)
                {
                    foreach (RdmDevice.PortEntry portEntry in (IEnumerable<RdmDevice.PortEntry>) this.ports.Values)
                        portEntry.IsRequesting = true;
                }

                this.sendingEnabled.Set();
            }
            else
                this.sendingEnabled.Reset();
        }
    }

    /// <summary>Gets interface GUID.</summary>
    public Guid Guid => this.interfaceGuid;

    /// <summary>Gets next transaction no.</summary>
    public uint NextTransactionNo
    {
        get
        {
            ++this.transactionNo;
            return this.transactionNo - 1U;
        }
    }

    /// <summary>Gets active ports count.</summary>
    public int PortCount
    {
        get
        {
            lock (this.syncRoot)
                return this.ports.Count;
        }
    }

    /// <summary>Gets active and enabled ports count.</summary>
    public int EnabledPortCount
    {
        get
        {
            lock (this.syncRoot)
                return this.ports.Count<KeyValuePair<int, RdmDevice.PortEntry>>((Func<KeyValuePair<int, RdmDevice.PortEntry>, bool>) (portEntry => portEntry.Value.Port.IsEnabled));
        }
    }

    /// <summary>Gets the RDM controller.</summary>
    public RFM RdmManager => this.rdmManager;

    /// <summary>Gets the running state.</summary>
    public bool IsRunning
    {
        get => this.isRunning;
        private set
        {
            this.isRunning = value;
            // The event is raised on every assignment, and Start and Stop assign only when the
            // state actually changes.
            this.RunningStateChanged?.Invoke((object) this, this.IsRunning);
        }
    }

    /// <summary>Gets all configured ports.</summary>
    public IReadOnlyCollection<LFM> Ports
    {
        get
        {
            // This returns a copied list, so callers can enumerate it without holding the lock.
            lock (this.syncRoot)
                return (IReadOnlyCollection<LFM>) this.ports.Values.Select<RdmDevice.PortEntry, LFM>((Func<RdmDevice.PortEntry, LFM>) (portEntry => portEntry.Port)).ToList<LFM>().AsReadOnly();
        }
    }

    /// <summary>Called when the running state has changed.</summary>
    public event EventHandler<bool> RunningStateChanged;

    /// <summary>Called when a self propelled port request is accepted or aborted.</summary>
    /// <param name="portId">The port id.</param>
    public void PortRequestCompleted(int portId)
    {
        bool flag;
        lock (this.syncRoot)
        {
            RdmDevice.PortEntry portEntry;
            if (this.ports.TryGetValue(portId, out portEntry))
                portEntry.IsRequesting = false;
            // The flag is true when every enabled port has stopped requesting; disabled ports are
            // ignored, and no ports at all counts as true. For example, port 1 enabled and not
            // requesting plus port 2 disabled and requesting gives true.
            flag = this.ports.All<KeyValuePair<int, RdmDevice.PortEntry>>((Func<KeyValuePair<int, RdmDevice.PortEntry>, bool>) (p => !(p.Value.IsRequesting & p.Value.Port.IsEnabled) && p.Value.Port.IsEnabled || !p.Value.Port.IsEnabled));
        }
        if (!flag)
            return;
        // This call happens after the lock is released.
        this.RdmManager.E(this);
    }

    /// <summary>Adds a port.</summary>
    /// <param name="port">The port.</param>
    public void AddPort(LFM port)
    {
        if (port == null)
            return;
        lock (this.syncRoot)
        {
            if (this.ports.ContainsKey((int) port.PortId))
                return;
            // New ports start not requesting, so the worker skips them until sending is enabled
            // again.
            this.ports.Add((int) port.PortId, new RdmDevice.PortEntry(port, false));
        }
    }

    public void RemovePort(LFM port)
    {
        if (port == null)
            return;
        lock (this.syncRoot)
        {
            if (this.ports == null || !this.ports.ContainsKey((int) port.PortId))
                return;
            // The port passed in is disposed, then the entry with its id is removed.
            port.Dispose();
            this.ports.Remove((int) port.PortId);
        }
    }

    /// <summary>Gets a port by UID.</summary>
    /// <param name="portId">The UID.</param>
    /// <param name="port">The port.</param>
    /// <returns>Port found.</returns>
    public bool TryGetPort(int portId, out LFM port)
    {
        lock (this.syncRoot)
        {
            RdmDevice.PortEntry portEntry;
            if (this.ports.TryGetValue(portId, out portEntry))
            {
                port = portEntry.Port;
                return true;
            }
        }
        port = (LFM) null;
        return false;
    }

    /// <summary>Starts the port.</summary>
    public void Start()
    {
        if (this.IsRunning)
            return;
        // IsRunning is set before the thread starts so the worker's loop condition holds on entry.
        this.IsRunning = true;
        this.workerThread = new Thread(new ParameterizedThreadStart(this.Worker))
        {
            Name = string.Format(CXX.E(10019), (object) this.Guid)
        };
        this.workerThread.Start();
    }

    /// <summary>Stops the port.</summary>
    public void Stop()
    {
        if (!this.IsRunning)
            return;
        // The event is set only to wake a worker blocked in WaitOne so it sees IsRunning false and
        // exits. It is reset afterwards so sending stays off.
        this.IsSendingEnabled = false;
        this.IsRunning = false;
        this.sendingEnabled.Set();
        // Waits up to 10000 ms for the worker to end before aborting it.
        if (!this.workerThread.Join(10000))
            this.workerThread.Abort();
        this.sendingEnabled.Reset();
        this.workerThread = (Thread) null;
    }

    /// <summary>Worker thread.</summary>
    /// <param name="state">Unused.</param>
    private void Worker(object state)
    {
        while (this.IsRunning)
        {
            this.sendingEnabled.WaitOne();
            // Iterates a snapshot of the ports taken under syncRoot.
            List<RdmDevice.PortEntry> entries;
            lock (this.syncRoot)
                entries = this.ports.Values.ToList<RdmDevice.PortEntry>();
            foreach (RdmDevice.PortEntry portEntry in entries)
            {
                // J runs outside the lock, so ports can be added or removed and
                // PortRequestCompleted can run meanwhile.
                if (portEntry.IsRequesting)
                    portEntry.Port.J();
            }
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Pairs a port with whether the worker should still call J on it.
    /// </summary>
    private sealed class PortEntry
    {
        public readonly LFM Port;
        public bool IsRequesting;

        public PortEntry(LFM port, bool isRequesting)
        {
            this.Port = port;
            this.IsRequesting = isRequesting;
        }
    }
}
