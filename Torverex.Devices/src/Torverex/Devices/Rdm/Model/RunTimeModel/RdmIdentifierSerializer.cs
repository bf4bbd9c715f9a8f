/*
 * Converts RdmIdentifier values to and from text through one shared Instance, since the private
 * constructor blocks other instances; output uses the value's ToString, and parsing is done by
 * RdmIdentifier.TryParse.
 */
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    public sealed class RdmIdentifierSerializer : IValueTypeSerializer<RdmIdentifier>
    {
        private RdmIdentifierSerializer()
        {
        }

        public static readonly RdmIdentifierSerializer Instance = new RdmIdentifierSerializer();

        public string GetTextValue(RdmIdentifier value)
        {
            return value.ToString();
        }

        /// <summary>
        /// On a failed parse the out value stays fallbackValue and false is returned; on success it
        /// holds the parsed identifier and true is returned.
        /// </summary>
        public bool ParseTextValue(string textValue, bool requiresValue, RdmIdentifier fallbackValue, out RdmIdentifier value)
        {
            value = fallbackValue;

            RdmIdentifier tempValue;
            var parseResult = RdmIdentifier.TryParse(textValue, out tempValue);
            if (parseResult)
            {
                value = tempValue;
            }

            return parseResult;
        }
    }
}
