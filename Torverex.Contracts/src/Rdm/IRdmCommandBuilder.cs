/*
 * Creates commands from a raw 16-bit pid or an RdmPid value, plus a get flag and payload.
 */
using System.ComponentModel;

namespace Torverex.Contracts.Rdm
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IRdmCommandBuilder
    {
        IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload);
        IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload);
    }
}
