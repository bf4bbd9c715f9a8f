using System;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Force multiple coils request for Modbus.
    /// </summary>
    internal sealed class ForceMultipleCoilsRequest : ModbusRequest
    {
        private readonly ushort startAddress;
        private readonly CoilState[] coilStates;

        public ForceMultipleCoilsRequest(ushort startAddress, CoilState[] coilStates) : base(
            ModbusFunctionCode.ForceMultipleCoils, CreateFrameData(startAddress,
                coilStates))
        {
            this.startAddress = startAddress;
            this.coilStates = coilStates;
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        public CoilState[] CoilStates
        {
            get { return coilStates; }
        }

        private static byte[] CreateFrameData(ushort startAddress, CoilState[] coilStates)
        {
            var coilCount = coilStates.Length;
            // The check runs inside CreateFrameData, so an invalid count throws before the base
            // constructor takes an identifier.
            if (coilCount < 1 || coilCount > 1968)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38799));
            }

            // The count is rounded up to whole bytes, so 10 coils need 2 bytes.
            var byteCount = coilCount / 8;
            if (coilCount % 8 != 0)
            {
                byteCount++;
            }

            // The layout is address (2 bytes), count (2), byte count (1), then the packed coil
            // bits.
            var frame = new byte[5 + byteCount];
            frame[0] = (byte) ((startAddress >> 8) & 255);
            frame[1] = (byte) (startAddress & 255);
            frame[2] = (byte) ((coilCount >> 8) & 255);
            frame[3] = (byte) (coilCount & 255);
            frame[4] = (byte) byteCount;
            for (var i = 0; i < coilCount; i++)
            {
                var coilState = coilStates[i];
                var byteIndex = i / 8 + 5;
                var bitIndex = i % 8;
                // Coil i goes to bit i%8 of data byte i/8, least significant bit first. For
                // example, coil 9 sets bit 1 of frame[6]. Off coils stay 0.
                if (coilState == CoilState.On)
                {
                    frame[byteIndex] |= (byte) (1 << bitIndex);
                }
            }

            return frame;
        }
    }
}
