using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
        /// <summary>
        /// Überträgt eine RDM-Nachricht mit einem Bitfeld, wobei jedes Bit als eigenes Byte gesendet wird.
        /// </summary>
        internal sealed class BitArrayTask : BroadcastableTask<System.Collections.BitArray> 
        {
            public BitArrayTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, System.Collections.BitArray values) :
                base(id, port, parameterId, values)
            {
            }

            public override bool Transfer()
            {
                try
                {
                    // Only the first BitArray is sent, and the constructor supplies exactly one.
                    var bitArray = this.Values[0];
                    // Uses one byte per bit, each 0 or 1. For example, 10 bits become 10 bytes.
                    var bytes = new byte[bitArray.Length];

                    for (int index = 0; index < bitArray.Length; index++)
                    {
                        bytes[index] = Convert.ToByte(bitArray[index]);
                    }

                    RdmCMessages.Broadcast(this.Identifier.RdmUniqueId, this.Port, (ushort)this.ParameterId, bytes, this.Identifier.SubDeviceIndex);
                }
                catch (Exception)
                {
                    // Any exception from conversion or sending becomes false, and the caller sees
                    // only the success flag.
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Transferiert eine einteilige RDM-Nachricht mit Systemzeitstempel.
        /// </summary>
        internal sealed class DateTimeTask : BroadcastableTask<DateTime>
        {
            /// <summary>
            /// Aufbau einen neuen <see cref="DateTimeTask"/>.
            /// </summary>
            /// <param name="id">RDM Identifikation, die zum Versenden der Nachricht genutzt wird.</param>
            /// <param name="port">Port, über den die Nachricht versendet wird.</param>
            /// <param name="parameterId">RDM Parameter der Nachricht.</param>
            /// <param name="values">Wert, der mit der Nachricht versendet werden soll.</param>
            public DateTimeTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, DateTime values) :
                base(id, port, parameterId, values)
            {
            }

            public override bool Transfer()
            {
                try
                {
                    // Only the first timestamp is sent, and the constructor supplies exactly one.
                    RdmCMessages.Broadcast(this.Identifier.RdmUniqueId, this.Port, (ushort)this.ParameterId, this.Values[0], this.Identifier.SubDeviceIndex);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }
}
