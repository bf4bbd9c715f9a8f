/*
 * Parses a read-coils reply laid out as function code, byte count, then packed coil bits. Each bit
 * becomes a word at consecutive addresses from the request's start address.
 */
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ReadCoilsResponse : ModbusResponse
    {
        public ReadCoilsResponse(byte[] pduData) : base(pduData)
        {
        }

        protected override bool EvaluateDataResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            // no crc calc; only pdu here
            if (PduData.Length < 2)
            {
                return false;
            }

            // The byte count must fit inside the PDU; a count larger than the bytes received
            // rejects the whole reply.
            byte byteCount = PduData[1];
            if (PduData.Length < byteCount + 2)
            {
                return false;
            }

            ushort modbusAddress = modbusRequest.ModbusStartAddress;
            int wordCount = modbusRequest.ModbusValues.Count;
            int responseCount = 0;
            // Bits are taken least significant first. The loops stop after as many bits as the
            // request had values, so padding bits in the last byte are ignored. With data byte
            // 0x05 and three values, start, start+1 and start+2 become 0xFF00, 0x0000 and 0xFF00.
            for (int index = 2; index < byteCount + 2 && responseCount < wordCount; index++)
            {
                byte bValue = PduData[index];

                for (int bValueMask = 0; bValueMask < 8 && responseCount < wordCount ; bValueMask++)
                {
                    ushort wValue = (ushort)((bValue & (1 << bValueMask)) > 0 ? 0xff00 : 0x0000);
                    // Existing entries in the shared dictionary are overwritten in place, so a
                    // later request in the same sequence replaces earlier words at the same
                    // address.
                    if (!wordValues.TryGetValue(modbusAddress, out var modbusWordValue))
                    {
                        modbusWordValue = new ModbusWordValue(modbusAddress);
                        wordValues.Add(modbusWordValue.Address, modbusWordValue);
                    }

                    modbusWordValue.WordValue = wValue;
                    responseCount++;
                    modbusAddress++;
                }
            }
            
            // A reply with fewer bits than requested still counts as valid data; the addresses it
            // does not reach keep whatever they held.
            return true;
        }

        /// <summary>
        /// Returning false means a PDU that fails the data checks ends up Invalid.
        /// </summary>
        protected override bool EvaluateErrorResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            return false;
        }
    }
}
