using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <exclude />
    internal sealed class RdmAttribute : IRdmAttribute
    {
        private readonly string _identifier;
        private readonly string _value;

        /// <summary>
        /// Neither argument is checked, so null identifiers and values are kept as given.
        /// </summary>
        public RdmAttribute(string identifier, string value)
        {
            _identifier = identifier;
            _value = value;
        }

        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        /// <value>
        /// <para>The name of the attribute.</para>
        /// </value>
        public string Identifier
        {
            get { return _identifier; }
        }
        
        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <value>
        /// <para>The value of the attribute.</para>
        /// </value>
        public string Value
        {
            get { return _value; }
        }
    }
}
