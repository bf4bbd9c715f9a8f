/*
 * Represents an RDM attribute whose value is a BitArray, built either from a ready BitArray or
 * from raw payload bytes converted by ByteConversion. Its text form is a comma-separated list of
 * booleans, which CreateFromTextValue parses back into a new attribute, and the Base64 form wraps
 * that same text. Clone rebuilds the attribute under another parent with the current value, change
 * time, hidden flag and linked attributes.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmBitFieldAttribute : RdmAttribute<BitArray>
    {
        public RdmBitFieldAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, BitArray value, DateTime lastChange, bool hiddenElement = false, IEnumerable<RdmAttribute<BitArray>> linkedAttributes = null) : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {}

        /// <summary>
        /// The BitArray passed to the base has one bit per payload byte, and the body then replaces
        /// Value with the converted bits, so the final length comes from ByteConversion.ToBitArray.
        /// A null payloadBytes fails on .Length before the base constructor runs.
        /// </summary>
        internal RdmBitFieldAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, byte[] payloadBytes, DateTime lastChange, bool hiddenElement = false) : base (identifier, model, parent, new BitArray(payloadBytes.Length), lastChange, hiddenElement)
        {
            Value = ByteConversion.ToBitArray(payloadBytes);
        }

        public override string GetBase64TextValue()
        {
            // Encodes the same comma-separated text that GetTextValue produces, not the raw bits.
            return RdmBase64Encoding.Base64Encode(GetTextValue());
        }

        public override string GetTextValue()
        {
            // Each bit becomes its bool text plus a comma, and the last comma is trimmed. Bits
            // true,false,true give "True,False,True", and an empty array gives an empty string.
            string sb = "";
            foreach (bool v in Value)
            {
                sb += $"{v},";
            }
            return sb.TrimEnd(',');
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            
            // Uses the public constructor with the current Value, LastChange, hidden flag and
            // linked attributes; only the parent changes.
            return new RdmBitFieldAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement , LinkedAttributes);
        }

        internal static RdmBitFieldAttribute CreateFromTextValue(string identifier, RdmRunTimeModel model, RdmElement parent, string value, DateTime lastChange)
        {
            try
            {
                // RemoveEmptyEntries drops empty pieces, so "True,,False" yields two bits and an
                // empty string yields a zero-length array.
                var valueArr = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var arr = new BitArray(valueArr.Length);
                for (int i = 0; i < valueArr.Length; i++)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case, matching
                    // what GetTextValue writes; any other token throws and ends up in the catch.
                    arr[i] = Convert.ToBoolean(valueArr[i]);
                }
                return new RdmBitFieldAttribute(identifier, model, parent,arr, lastChange);
            }
            catch (Exception)
            {
                // Any failure, including a null value or a token that is not a boolean, is
                // reported as a null result instead of an exception, so callers must check for
                // null.
                return null;
            }
        }
    }
}
