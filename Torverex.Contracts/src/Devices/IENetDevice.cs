/*
 * ENet device control: firmware update, file upload at a required runlevel with optional retry,
 * switching between bootloader and application mode, and restart.
 */
namespace Torverex.Contracts.Devices
{
    public interface IENetDevice : IDevice
    {
        void UpdateFirmware(string pathToFirmware);
        void UploadFile(string pathToSourceFile, string targetFileName, ENetRunlevel requiredRunlevel, bool retryOnError);
        
        void GoToBootloaderMode();
        void GoToApplicationMode();
        
        void Restart();
    }
}
