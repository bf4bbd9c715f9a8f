/*
 * Holds one RDM attribute as an identifier and value pair, both set once at construction.
 */
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    class RdmAttribute : IRdmAttribute
    {
        /// <summary>
        /// Stores both arguments as given, including null.
        /// </summary>
        public RdmAttribute(string identifier, string value)
        {
            Identifier = identifier;
            Value = value;
        }

        public string Identifier
        {
            get;
        }

        public string Value 
        { 
            get; 
        }
    }
}
