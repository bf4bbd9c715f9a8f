using System;
using A;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Model
{
    /// <summary>
    /// Represents a status message from RDM together with its description found in RdmStatusMessageIdDescriptions.
    /// </summary>
    public class RdmStatusMessageWrapper
    {
        /// <summary>
        /// A description is optional; a null description changes both the text produced by ToString
        /// and the result of Equals.
        /// </summary>
        private readonly RdmStatusMessage _statusMessage;
        private readonly RdmStatusMessageIdDescription _rdmStatusMessageIdDescription;
        private ulong _occurrences;

        /// <summary>
        /// Creates a new message wrapper based on an original status message and its accompanying description.
        /// </summary>
        /// <param name="statusMessage">Original RDM status message as it was returned by the device.</param>
        /// <param name="rdmStatusMessageIdDescription">Description from RdmStatusMessageIdDescriptions for this status message.</param>
        public RdmStatusMessageWrapper(RdmStatusMessage statusMessage, RdmStatusMessageIdDescription rdmStatusMessageIdDescription)
        {
            _statusMessage = statusMessage;
            _rdmStatusMessageIdDescription = rdmStatusMessageIdDescription;
            // Counting starts at zero and is left to callers; Clone also produces a wrapper with
            // zero occurrences.
            Occurrences = 0;
        }

        /// <summary>
        /// Returns the original status message as it was returned by the device.
        /// </summary>
        public RdmStatusMessage StatusMessage { get { return _statusMessage; } }

        /// <summary>
        /// Returns the description from RdmStatusMessageIdDescriptions for this status message.
        /// </summary>
        public RdmStatusMessageIdDescription RdmStatusMessageIdDescription { get { return _rdmStatusMessageIdDescription; } }

        /// <summary>
        /// Gets or sets the number how often this status message occurred.
        /// </summary>
        public ulong Occurrences
        {
            get { return _occurrences; }
            set { _occurrences = value; }
        }

        /// <summary>
        /// Returns the description of the status message with its placeholders replaced by the message values.
        /// </summary>
        public override string ToString()
        {
            string descriptionText;

            // Without a description, the text falls back to a generic format built from the
            // message id and both raw values.
            if (RdmStatusMessageIdDescription != null)
            {
                descriptionText = RdmStatusMessageIdDescription.Description;

                int valueCounter = 0;
                int position = -1;

                // Each '%' uses up one value: the first placeholder takes Value1 and every later
                // one takes Value2. For example, "%d of %d" with values 3 and 7 gives "3 of 7".
                while ((position = descriptionText.IndexOf('%', position + 1)) >= 0)
                {
                    var value = valueCounter == 0 ? StatusMessage.Value1 : StatusMessage.Value2;
                    var valueText = "";

                    // The character after '%' selects the format. An unknown letter leaves the
                    // placeholder in the text but still uses up a value.
                    switch (descriptionText[position + 1])
                    {
                        case 'L':
                            valueText = String.Format(LFD.K(8715), value);
                            break;
                        case 'x':
                            valueText = String.Format(LFD.K(8746), value);
                            break;
                        case 'd':
                            valueText = value.ToString();
                            break;
                    }

                    if (!String.IsNullOrEmpty(valueText))
                    {
                        // The replacement drops two characters, the '%' and its format letter. The
                        // next search starts one character after the replaced position.
                        descriptionText = descriptionText.Substring(0, position) + valueText + descriptionText.Substring(position + 2);
                    }

                    valueCounter++;
                }
            }
            else
            {
                descriptionText = String.Format(LFD.K(8757),
                    StatusMessage.StatusMessageId, StatusMessage.Value1, StatusMessage.Value2);
            }
            return descriptionText;
        }

        /// <summary>
        /// Not using default equals, because otherwise the list contains function would not function properly.
        /// </summary>
        public override bool Equals(object otherObject)
        {
            var otherMessage = otherObject as RdmStatusMessageWrapper;
            if (otherMessage != null)
            {
                // Two wrappers are equal only if the status messages are equal and the descriptions
                // are equal, where two null descriptions count as equal.
                return StatusMessage.Equals(otherMessage.StatusMessage)
                       && object.Equals(RdmStatusMessageIdDescription, otherMessage.RdmStatusMessageIdDescription);
            }
            return false;
        }

        /// <summary>
        /// Overriding the hash code to be able to pack RdmStatusMessages into a hash set.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash mixes the message hash with the description hash. A null description
                // adds 0, and unchecked lets the multiplication wrap around.
                return (StatusMessage.GetHashCode() * 0x18d) ^ (RdmStatusMessageIdDescription != null ? RdmStatusMessageIdDescription.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Creates a copy of this status message wrapper.
        /// </summary>
        public RdmStatusMessageWrapper Clone()
        {
            // The clone keeps the same status message and gets a copy of the description, or null
            // if there is none.
            return new RdmStatusMessageWrapper(StatusMessage, RdmStatusMessageIdDescription != null ? RdmStatusMessageIdDescription.Clone() : null);
        }
    }

}
