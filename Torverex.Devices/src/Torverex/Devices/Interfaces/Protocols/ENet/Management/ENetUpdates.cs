using System.IO;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
   /// <summary>
   /// The firmware updates for ENet devices, as <see cref="ENetFirmwareProvider"/> finds them among
   /// the embedded firmware images. Without embedded images there is no update and no firmware.
   /// </summary>
   internal static class ENetUpdates
   {
      /// <summary>
      /// Whether the catalogue holds newer firmware for the device (see
      /// <see cref="ENetFirmwareProvider.HasNewerFirmware"/>).
      /// </summary>
      internal static bool HasUpdate(ENetDeviceType deviceType, SymplHardwareType symplType, IVersionNo currentVersion, out bool isCriticalUpdate, out VersionNo newerVersion)
      {
         bool hasUpdate = ENetFirmwareProvider.HasNewerFirmware(deviceType, symplType, currentVersion, out isCriticalUpdate, out IVersionNo newer);
         newerVersion = (VersionNo)newer;
         return hasUpdate;
      }

      /// <summary>
      /// The firmware image for the device, or null if none is embedded. The caller owns the stream.
      /// </summary>
      internal static Stream GetFirmware(ENetDeviceType deviceType, SymplHardwareType symplType, IVersionNo currentVersion)
      {
         return ENetFirmwareProvider.GetFirmware(deviceType, symplType, currentVersion);
      }
   }
}
