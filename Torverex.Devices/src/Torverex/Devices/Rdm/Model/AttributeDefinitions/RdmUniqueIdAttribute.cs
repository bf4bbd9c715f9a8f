/*
 * Stores an RdmUniqueId as an RDM attribute. It is rendered through the value's own ToString,
 * either plain or Base64-encoded.
 */
using System;

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmUniqueIdAttribute : RdmAttribute<RdmUniqueId>
    {
        /// <summary>
        /// The hidden flag and linked attributes are not accepted here, so the base constructor
        /// receives neither.
        /// </summary>
        public RdmUniqueIdAttribute(string identifier, IRdmRunTimeModel runTimeModel,
            RdmElement parent, RdmUniqueId value, DateTime lastChange) : 
            base(identifier, runTimeModel, parent, value, lastChange)
        {
        }

        public override string GetBase64TextValue()
        {
            // Both text forms depend on RdmUniqueId.ToString, so changing that format changes what
            // is encoded.
            return RdmBase64Encoding.Base64Encode(Value.ToString());
        }

        public override string GetTextValue()
        {
            return Value.ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // Only identifier, model, value and LastChange carry over, matching the reduced
            // constructor above.
            return new RdmUniqueIdAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange);
        }
    }
}
