/*
 * The two command classes a template can carry: Get and Set.
 */
namespace Torverex.Contracts.Internal.RdmCommand
{
    public enum RdmCommandClass
    {
        Get,
        Set
    }
}
