/*
 * Holds an identifier string and a value string for IRdmAttribute, set once by the constructor and
 * returned unchanged by the two read-only getters.
 */
using Torverex.Contracts.Rdm;

namespace A
{
    internal sealed class RdmAttribute : IRdmAttribute
    {
        private readonly string identifier;

        private readonly string value;

        /// <summary>
        /// Neither argument is checked, so null strings are stored and later returned as they are.
        /// </summary>
        public RdmAttribute(string attr, string value)
        {
            this.identifier = attr;
            this.value = value;
        }

        public string Identifier
        {
            get
            {
                return this.identifier;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
