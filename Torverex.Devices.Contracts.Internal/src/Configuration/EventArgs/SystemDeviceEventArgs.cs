using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.EventArgs
{
  /// <summary>
  /// EventArgs for Events that concern system devices
  /// </summary>
  public sealed class SystemDeviceEventArgs: System.EventArgs
  {
    /// <summary>
    /// The single-device constructor wraps the device in a one-element array, so handlers always
    /// read an array.
    /// </summary>
    readonly ISystemDevice[] m_Devices;

    /// <summary>
    /// Constructor for the SystemDeviceEventArgs class
    /// </summary>
    /// <param name="device">The device this event is concerned with</param>
    public SystemDeviceEventArgs(ISystemDevice device)
    {
      m_Devices = new ISystemDevice[] {device};
    }

    /// <summary>
    /// Constructor for the SystemDeviceEventArgs class
    /// </summary>
    /// <param name="devices">The devices this event is concerned with</param>
    public SystemDeviceEventArgs(ISystemDevice[] devices)
    {
      // The caller's array is stored without copying, so later changes to it show through Devices.
      // A null array is stored as null.
      m_Devices = devices;
    }
    
    /// <summary>
    /// The devices this event is concerned with.
    /// </summary>
    public ISystemDevice[] Devices => m_Devices;
  }
}
