/*
 * Parses a read-holding-registers reply laid out as function code, byte count, then register data.
 * It stores one word per two data bytes at consecutive addresses from the request's start address
 * in the shared dictionary.
 */
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ReadHoldingRegistersResponse : ModbusResponse
    {
        public ReadHoldingRegistersResponse(byte[] pduData) : base(pduData)
        {
        }
        protected override bool EvaluateDataResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            // no crc calc; only pdu here
            if (PduData.Length < 2)
            {
                return false;
            }

            // The byte count must not exceed the bytes present; a longer claim rejects the reply.
            byte byteCount = PduData[1];
            if (PduData.Length < byteCount + 2)
            {
                return false;
            }

            ushort modbusAddress = modbusRequest.ModbusStartAddress;
            // Unlike the coil parser, this loop is not limited by the requested count: it stores
            // every pair the byte count covers, so a byte count of 4 fills start and start+1.
            for (int index = 2; index < byteCount + 2; index += 2)
            {
                // The address advances even when a pair cannot be read, so later registers stay
                // aligned with their addresses.
                if (ModbusHelper.GetUShort(PduData, index, out var uValue))
                {
                    if (!wordValues.TryGetValue(modbusAddress, out var modbusWordValue))
                    {
                        modbusWordValue = new ModbusWordValue(modbusAddress);
                        wordValues.Add(modbusWordValue.Address, modbusWordValue);
                    }

                    modbusWordValue.WordValue = uValue;
                }


                modbusAddress++;
            }

            return true;
        }

        protected override bool EvaluateErrorResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            // Returning true makes a reply that fails the data checks count as an error response.
            return true;
        }
    }
}
