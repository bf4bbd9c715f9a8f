/*
 * Two device commands with no arguments or results: restart and reset to defaults.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    public interface IManagedSymplTraceMasterDevice 
    {
        void RestartDevice();
        void ResetToDefaults();
    }
}
