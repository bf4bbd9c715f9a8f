/*
 * Keeps a MODBUS/TCP bus interface's enabled flag, remote IP address and port in step with the
 * device configuration, and opens or closes the interface around them. The constructor reads these
 * values from the device's generic and TCP MODBUS bus interfaces and passes the flag to SetActive.
 * Later attribute changes arrive through IndexingValuesSetup and go through the Host and Port
 * setters, which call Reopen or Close. Open only creates a fresh cancellation source when a host
 * is set. Close cancels that source and reports the live interface unavailable and offline. After
 * a lost connection, ScheduleReconnect waits and then calls Reopen.
 */
namespace Torverex.Devices.Interfaces.Modbus
{
  using System;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;

  using Torverex.Devices.Contracts.Internal.Configuration;
  using Torverex.Devices.Interfaces.Modbus.Topology;

  /// <summary>
  /// Represents a device with a TCP/IP (Ethernet) bus interface supporting
  /// the MODBUS/TCP protocol.
  /// </summary>
  /// <remarks><para>A pair consisting of an IP address and a port number identifies an
  /// endpoint on the TCP/IP network.</para>
  /// </remarks>
  internal sealed class EthernetModbusTcpInterface : ModbusTcpInterface
  {
    public int RefreshInterval { get; set; } = 50;

    /// <summary>
    /// Milliseconds. ScheduleReconnect logs this value in seconds (1500 / 1000.0 = 1.5) and delays
    /// for five times it, 7500 ms.
    /// </summary>
    private const int ReconnectionTimeout = 1500;

    /// <summary>
    /// Created once and cancelled only by Dispose, so a pending reconnect delay ends when the
    /// interface is disposed.
    /// </summary>
    private readonly CancellationTokenSource _reconnectCancellationTokenSource;

    private bool _isDisposed;
    private bool _isEnabled;
    /// <summary>
    /// Open creates it; Close cancels, disposes and nulls it. Null therefore means closed.
    /// </summary>
    private CancellationTokenSource _modbusCancellationTokenSource;

    /// <summary>
    /// IPAddress.Any means no host is configured: Open and the Host setter treat it like null and
    /// do not open.
    /// </summary>
    private IPAddress _ipAddress = IPAddress.Any;
    private int _port = 502;

    public EthernetModbusTcpInterface(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveInterface) 
      : base(systemDevice, liveInterface)
    {
      this._reconnectCancellationTokenSource = new CancellationTokenSource();

      // Without a generic MODBUS bus interface, _isEnabled stays false. Reopen and
      // ScheduleReconnect then do nothing until IndexingValuesSetup receives the active attribute.
      IBusInterface modbusGenericBusInterface = systemDevice.FindSoleInterface(ModbusBusGenericInterface.Type);
      if (modbusGenericBusInterface != null)
      {
        this._isEnabled = modbusGenericBusInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeActive);
      }

      // Without a TCP bus interface, the defaults IPAddress.Any and 502 remain.
      IBusInterface modbusSocketBusInterface = systemDevice.FindSoleInterface(ModbusBusTcpInterface.Type);
      if (modbusSocketBusInterface != null)
      {
        this._ipAddress = modbusSocketBusInterface.GetAttributeValue(ModbusBusTcpInterface.AttributeIp);
        this._port = modbusSocketBusInterface.GetAttributeValue(ModbusBusTcpInterface.AttributePort);
      }

      this.SetActive(this._isEnabled);
    }

    public override void Dispose()
    {
      // The flag makes repeated Dispose calls return early. Close runs first, so the live
      // interface is reported unavailable and offline before the reconnect source is cancelled.
      if (!this._isDisposed)
      {
        this.Close();

        if (this._reconnectCancellationTokenSource != null)
        {
          this._reconnectCancellationTokenSource.Cancel();
          this._reconnectCancellationTokenSource.Dispose();
        }

        this._isDisposed = true;
      }
    }

    public IPAddress Host
    {
      get { return this._ipAddress; }

      set
      {
        // object.Equals handles null on either side, so assigning the current address again
        // neither reopens nor closes.
        if (!object.Equals(this._ipAddress, value))
        {
          this._ipAddress = value;
          // Reopen still returns early while disabled, so a new address on a disabled interface is
          // only stored.
          if (this._ipAddress != null && !this._ipAddress.Equals(IPAddress.Any))
          {
            this.Reopen();
          }
          else
          {
            this.Close();
          }
        }
      }
    }

    public int Port
    {
      get { return this._port; }

      set
      {
        // Port 0 is accepted. An out-of-range value is logged and closes the interface but leaves
        // the previous port in _port. Setting the same port again still calls Reopen.
        if (value >= 0 && value <= 65535)
        {
          this._port = value;
          this.Reopen();
        }
        else
        {
          this._logBook.Error("Port must be in range 0-65535");
          this.Close();
        }
      }
    }

    public override void Open()
    {
      // After Dispose, no new cancellation source is created.
      if (this._isDisposed)
      {
        return;
      }

      // Open does not cancel an existing source, which is why Reopen calls Close first. With
      // IPAddress.Any or null, the field stays null.
      if (this._ipAddress != null && !this._ipAddress.Equals(IPAddress.Any))
      {
        this._modbusCancellationTokenSource = new CancellationTokenSource();
      }
    }

    public override void Close()
    {
      // A second Close skips this block but still sets the live interface unavailable and offline,
      // raising both change events again. The casts assume the base holds a
      // LiveModbusTcpInterface.
      if (this._modbusCancellationTokenSource != null)
      {
        this._modbusCancellationTokenSource.Cancel();
        this._modbusCancellationTokenSource.Dispose();
        this._modbusCancellationTokenSource = null;
      }

      ((LiveModbusTcpInterface)this.LiveInterface).SetAvailable(false);
      ((LiveModbusTcpInterface)this.LiveInterface).SetOnline(false);
    }

    public void Reopen()
    {
      // While disabled, Host and Port changes and scheduled reconnects open nothing.
      if (!this._isEnabled) return;

      this.Close();
      this.Open();
    }

    internal override void IndexingValuesSetup(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute)
    {
      // Each cast assumes the accessor carries the attribute's value type (bool, IPAddress or
      // int); a mismatch throws InvalidCastException.
      if (attribute.Descriptor == ModbusBusGenericInterface.AttributeActive)
      {
        this._isEnabled = ((Torverex.Devices.Configuration.Accessors.AttributeAccessor<bool>)attribute).Value;

        this.SetActive(_isEnabled);
      }
      else if (attribute.Descriptor == ModbusBusTcpInterface.AttributeIp)
      {
        this.Host = ((Torverex.Devices.Configuration.Accessors.AttributeAccessor<IPAddress>)attribute).Value;
      }
      else if (attribute.Descriptor == ModbusBusTcpInterface.AttributePort)
      {
        this.Port = ((Torverex.Devices.Configuration.Accessors.AttributeAccessor<int>)attribute).Value;
      }
    }

    /// <summary>
    /// Checks the token every 50 ms. A cancellation during the delay ends it with a
    /// TaskCanceledException rather than through the loop condition.
    /// </summary>
    private static async void ProcessModbusTask(CancellationToken cancellationToken)
    {
      while (!cancellationToken.IsCancellationRequested)
      {
        await Task.Delay(50, cancellationToken);
      }
    }

    /// <summary>
    /// Closes first, so the live interface goes offline at once, then starts a delayed Reopen bound
    /// to the token that Dispose cancels.
    /// </summary>
    private void ModbusSocketOnConnectionLost(object sender, EventArgs eventArgs)
    {
      this._logBook.WarnFormat("MODBUS connection to {0}:{1} lost.", this.Host, this.Port);
      this.Close();
      this.ScheduleReconnect(this._reconnectCancellationTokenSource.Token);
    }

    /// <summary>
    /// async void: the caller returns at the first await and does not observe the delay or its
    /// outcome.
    /// </summary>
    private async void ScheduleReconnect(CancellationToken ct)
    {
      if (!this._isEnabled)
      {
        return;
      }
      
      try
      {
        this._logBook.InfoFormat("Trying to reconnect to MODBUS device in {0}s ...", EthernetModbusTcpInterface.ReconnectionTimeout / 1000.0);
        // IsCompleted is also true for a cancelled delay. Passing ct to ContinueWith is what keeps
        // Reopen from running after Dispose; awaiting that cancelled continuation throws, and the
        // empty catch absorbs it.
        await Task.Delay(EthernetModbusTcpInterface.ReconnectionTimeout * 5, ct).ContinueWith(
         delegate (Task result)
         {
           if (result.IsCompleted)
           {
             this.Reopen();
           }
         }, ct);
      }
      catch (Exception)
      {
      }
    }
  }
}
