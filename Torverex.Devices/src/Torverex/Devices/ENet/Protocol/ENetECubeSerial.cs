using System;

namespace Torverex.Devices.ENet.Protocol
{
  /// <summary>
  /// Warning means the device replaced out-of-range values with defaults.
  /// </summary>
  internal enum ECubeSerialCfgResponse : byte
  {
    None = 0,
    Ok,        // Stored in device
    Warning,   // Values were too low or too high, changed to default
    Failed     // Device is in failure state (fuse blown, USB cable overload, ...)
  }

  internal enum ECubeSerialBufferState : byte
  {
    None = 0,
    TxBufferEmpty,
    TxBufferLow,
    TxBufferOverflow,
    RxBufferFull,
  }

  /// <summary>
  /// Bits combine: RxEnable with RxBufferFlush is 0x03, flushing before the receiver starts.
  /// </summary>
  [Flags]
  internal enum ECubeSerialRxFlags : byte
  {
    None = 0x00,
    RxEnable = 0x01,      // Enable/disable receiver
    RxBufferFlush = 0x02, // Flush buffer before enabling receiver
    RxSendOnError = 0x04, // Send packet even if a receiver error occured (e.g. missing frame or parity error)
  }
}
