using Torverex.Contracts.Devices;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <exclude mark="True" />
    public class RdmCommand : IRdmCommand
    {
        private ushort _pid;
        private bool _isGetCommand;
        private byte[] _payload;

        /// <summary>
        /// Pid holds the byte-swapped value when a command is built through BuildCommand; senders
        /// swap it back before range checks.
        /// </summary>
        public RdmCommand()
        {
        }

        /// <summary>
        /// The Pid of the message
        /// </summary>
        public ushort Pid
        {
            get
            {
                return _pid;
            }
            set
            {
                _pid = value;
            }
        }

        /// <summary>
        /// Indicated whether this is an get command or set command. There are some exceptional commands, which do not need
        /// to be a set request or get request.
        /// </summary>
        public bool IsGetCommand
        {
            get
            {
                return _isGetCommand;
            }
            set
            {
                _isGetCommand = value;
            }
        }

        /// <summary>
        /// The payload of the rdm message containing the command parameter.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                return _payload;
            }
            set
            {
                // The array is stored by reference; later changes by the caller alter the command.
                _payload = value;
            }
        }
    }
}
