/*
 * Byte status codes for command replies, both with the top bit set, and uint basic command
 * classes. Class numbers fall into ranges: single digits for application and loader control, 0x10
 * for system time, 0x200 for terminal IO and display, and 0x1000 for Pyxos setup.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetCommandStatus : byte
  {
    Ok = 0x80,
    Fail = 0x8f
  }

  internal enum ENetCommandBasicClass : uint
  {
    StartApplication = 0x00000001,
    ResetDevice = 0x00000002,
    EnterLoader = 0x00000003,
    SystemTimeGet = 0x00000010,
    SystemTimeSet = 0x00000011,
    PyxosBusStatusGet = 0x00001000,
    PyxosClientSetupGet = 0x00001001,
    PyxosClientSetupSet = 0x00001002,
    PyxosClientSetupSubmit = 0x00001003,
    TerminalDrycontactIo = 0x00000200,
    TerminalDisplayTextSetXy = 0x00000201,
    TerminalDisplayMemoryWrite = 0x00000202,
    TerminalDisplayConfig = 0x00000203,
    TerminalDisplayUserDefinedChar = 0x00000204,
    TerminalDisplayConfigGet = 0x00000205
  }
}
