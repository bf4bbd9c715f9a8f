/*
 * Kinds of model change: added, changed, removed or confirmed; zero is Added.
 */
namespace Torverex.Devices.Rdm.Model
{
    public enum RdmModelEventType
    {
        Added,
        Changed,
        Removed,
        Confirmed
    }
}
