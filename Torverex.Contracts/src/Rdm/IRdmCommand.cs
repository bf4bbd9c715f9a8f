/*
 * Mutable RDM command: parameter id, get-or-set flag and payload bytes.
 */
namespace Torverex.Contracts.Rdm
{
    public interface IRdmCommand
    {
        ushort Pid { get; set; }

        bool IsGetCommand { get; set; }
        
        byte[] Payload { get; set; }
    }
}
