namespace Torverex.Devices.ENet.Protocol
{
  /// <summary>
  /// Ok and Timeout are implicitly numbered 1 and 2; inserting a member shifts them.
  /// </summary>
  internal enum ECubeRdmResponseMsg : byte
  {
    None = 0,
    Ok, // response from dimmer
    Timeout // timeout waiting for response from dimmer
  };
}
