namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// Acts as a guard for several connection strategies. It provides access to the 
  /// bus role that the device interface is currently connected to, if any, and it also 
  /// provides access to the role that the user is trying to connect to.
  /// </summary>
  public interface IBusConnectionGuard
  {
    /// <summary>
    /// Gets the role where the device interface is currently connected to, otherwise 
    /// returns null
    /// </summary>
    IBusRole ConnectingBusRole { get; set; }

    /// <summary>
    /// Sets the new busrole that the device interface is or was connected to. 
    /// </summary>
    IBusRole NewBusRole { set; }
  }
}
