/*
 * Command that sends an RDM output request through the manager's COM interface. It carries a
 * handle, request data, code and value, and response data, code and value.
 */
using A;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class SetRdmOutCommand : TiUsbCommand
    {
        private readonly ushort requestCode;
        private readonly uint requestValue;
        private readonly ushort responseCode;
        private readonly uint responseValue;
        private ulong handle;
        private byte[] requestData;
        private byte[] responseData;

        public SetRdmOutCommand(ulong handle, byte[] requestData, ushort requestCode, uint requestValue, byte[] responseData, ushort responseCode, uint responseValue)
        {
            this.responseValue = responseValue;
            this.responseCode = responseCode;
            this.responseData = responseData;
            this.requestValue = requestValue;
            this.requestCode = requestCode;
            this.requestData = requestData;
            this.handle = handle;
        }

        internal override string Describe()
        {
            // Extends the base id text with both values, both codes and both data lengths. It
            // throws NullReferenceException if either byte array is null.
            return base.Describe() + KAE.H(51865) + this.requestValue.ToString() + KAE.H(51888) + this.requestCode.ToString() + KAE.H(51907) + this.requestData.Length.ToString() + KAE.H(51936) + this.responseValue.ToString() + KAE.H(51959) + this.responseCode.ToString() + KAE.H(51978) + this.responseData.Length.ToString();
        }

        internal override void Execute(TiUsbManager manager)
        {
            // The handle and both arrays go by ref, so the interop call can replace them. The
            // codes and values go by value. Nothing happens if the manager or its interface is
            // null.
            manager?.ComInterface?.DevSetRdmOut(ref this.handle, ref this.requestData, this.requestCode, this.requestValue, ref this.responseData, this.responseCode, this.responseValue);
        }
    }
}
