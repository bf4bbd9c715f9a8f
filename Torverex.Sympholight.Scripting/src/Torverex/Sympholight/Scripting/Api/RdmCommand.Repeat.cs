/*
 * Holds one RDM command for scripts: its parameter id, whether it is a get command, and its
 * payload bytes.
 */
using System;
using Torverex.Contracts.Rdm;

namespace Torverex.Sympholight.Scripting.Api;

internal sealed class RdmCommand : IRdmCommand
{
    public RdmCommand(ushort pid, bool isGetCommand, byte[] payload)
    {
        // A null payload is refused at construction; an empty array is accepted.
        if (payload == null)
        {
            throw new ArgumentNullException(nameof(payload));
        }
        
        Pid = pid;
        IsGetCommand = isGetCommand;
        Payload = payload;
    }
    
    public ushort Pid { get; set; }
    public bool IsGetCommand { get; set; }
    public byte[] Payload { get; set; }
}
