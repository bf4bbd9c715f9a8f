/*
 * Groups the descriptors one serial-port block type needs: string message ports in and out,
 * encodings each way, search and separator strings, and integer timeout and byte-threshold
 * properties.
 */
using Torverex.Contracts.Internal.Data;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    internal struct SerialPortDescriptorSet
    {
        public string PortType;
        public StringPortDescriptor MessageInPort;
        public StringPortDescriptor MessageOutPort;
        public EnumBlockPropertyDescriptor<StringEncoding> EncodingIn;
        public EnumBlockPropertyDescriptor<StringEncoding> EncodingOut;
        public StringBlockPropertyDescriptor SearchString;
        public StringBlockPropertyDescriptor SeparatorString;
        public Int64BlockPropertyDescriptor ReceiveTimeout;
        public Int64BlockPropertyDescriptor ReceivedBytesThreshold;
    }
}
