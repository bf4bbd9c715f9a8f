/*
 * Decodes an object-command message from raw bytes and passes the object identifier and the
 * command to the observer. Two 32-bit lengths sit at offsets 4 and 8 and are read in the machine's
 * byte order by BitConverter. The identifier follows in UTF-8 from offset 12, then one skipped
 * byte, then the command. Parsed values stay in the properties until the next message.
 */
using System;
using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class ObjectCommandMessageHandler : IMessageHandler
    {
        private int objectIdentifierLength;
        private int commandLength;
        private string objectIdentifier;
        private string command;

        public string MessageIdentifier
        {
            get
            {
                return StringTable.Get(32358);
            }
        }

        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            // A message that fails to parse is reported as not handled, and the observer is not
            // called.
            if (!this.TryParse(message))
                return false;
            observer.OnObjectCommand(this.ObjectIdentifier, this.Command);
            return true;
        }

        private bool TryParse(byte[] message)
        {
            // Twelve bytes cover the header, and negative lengths are rejected. The total is
            // summed as long, so large lengths cannot wrap past the size check. Example:
            // identifier length 2 and command length 3 need 13+2+3 = 18 bytes, with the identifier
            // at 12–13, byte 14 skipped and the command at 15–17.
            if (message == null || message.Length < 12)
                return false;
            this.ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            this.CommandLength = BitConverter.ToInt32(message, 8);
            if (this.ObjectIdentifierLength < 0 || this.CommandLength < 0)
                return false;
            if (13L + this.ObjectIdentifierLength + this.CommandLength > message.Length)
                return false;
            this.ObjectIdentifier = Encoding.UTF8.GetString(message, 12, this.ObjectIdentifierLength);
            this.Command = Encoding.UTF8.GetString(message, 13 + this.ObjectIdentifierLength, this.CommandLength);
            return true;
        }

        public int ObjectIdentifierLength
        {
            get
            {
                return this.objectIdentifierLength;
            }
            private set
            {
                this.objectIdentifierLength = value;
            }
        }

        public int CommandLength
        {
            get
            {
                return this.commandLength;
            }
            private set
            {
                this.commandLength = value;
            }
        }

        public string ObjectIdentifier
        {
            get
            {
                return this.objectIdentifier;
            }
            private set
            {
                this.objectIdentifier = value;
            }
        }

        public string Command
        {
            get
            {
                return this.command;
            }
            private set
            {
                this.command = value;
            }
        }
    }
}
