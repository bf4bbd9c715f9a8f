using System.Collections.Generic;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Shared readers of RDM parameter data.
    /// </summary>
    internal abstract class RdmPropertyHandlerBase
    {
        /// <summary>
        /// Reads a list of parameter ids (the SUPPORTED_PARAMETERS list) from parameter data, two
        /// bytes per id in host order, the form in which <see cref="Enum.RdmParameterId"/> holds
        /// the ids (read from the wire without swapping, as the message header does); a trailing
        /// odd byte is ignored.
        /// </summary>
        public static List<ushort> ReadUnsignedWordList(byte[] data)
        {
            var result = new List<ushort>();
            if (data == null)
            {
                return result;
            }

            for (var index = 0; index + 1 < data.Length; index += 2)
            {
                result.Add(System.BitConverter.ToUInt16(data, index));
            }

            return result;
        }
    }
}
