namespace SympholightCore.Workflow.Model
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using DataTypes;

    /// <summary>
    /// A simple port attribute that marks a port whose values are fetched and propagated
    /// when a connection to it is established.
    /// </summary>
    public class FetchAndPropagatePortValuesOnConnectAttribute : PortAttribute
    {
        /// <summary>
        /// The static constructor initializing this class and registering the `FetchAndPropagatePortValuesOnConnectAttribute`.
        /// </summary>
        static FetchAndPropagatePortValuesOnConnectAttribute()
        {
            // The type is registered once per AppDomain, in the static constructor, and the
            // returned id is shared by every instance.
            AttributeID = RegisterAttributeType(typeof(FetchAndPropagatePortValuesOnConnectAttribute));
        }

        /// <summary>
        /// Gets the identifier by which this attribute type may be referred to in script engines.
        /// </summary>
        public static int AttributeID { get; }

        /// <summary>
        /// Gets the identifier by which this attribute type may be referred to in script engines.
        /// </summary>
        public override int ID => AttributeID;

        /// <summary>
        /// Gets the value of this attribute. The value of this attribute is always <c>true</c>
        /// and setting it does neither change the value nor raise an event.
        /// </summary>
        public override object Value
        {
            get { return true; }
            // Writes are ignored, so the attribute reads as true in every case.
            set { /* Nothing to do, value always true */ }
        }

        /// <summary>
        /// Gets the value of this attribute. The value of this attribute is always <c>"True"</c>
        /// and setting it does neither change the value nor raise an event.
        /// </summary>
        public override string ValueText
        {
            // This is "True" from bool.ToString, kept consistent with Value.
            get { return true.ToString(); }
            set { /* Nothing to do, value always true */ }
        }

        /// <summary>
        /// Creates a copy of this attribute.
        /// </summary>
        /// <returns>copy of this attribute.</returns>
        public override IPortAttribute Clone()
        {
            // There is no state to copy, so a new instance is an equivalent copy.
            return new FetchAndPropagatePortValuesOnConnectAttribute();
        }
    }
}
