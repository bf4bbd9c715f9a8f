/*
 * Sends arrays of 16-, 32- or 8-bit values as RDM broadcasts through RdmCMessages.Broadcast,
 * together with the unique id, port, parameter id and sub-device index. Each class takes unsigned
 * values directly, or signed values that it converts and then hands to its unsigned constructor,
 * so Values always holds the unsigned type. Transfer turns any exception into a false return.
 */
using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    /// <summary>
    /// Überträgt eine RDM-konforme Nachricht die 16-Bit unsigned bzw. signed Datentyp benutzt nonblocking über einen Broadcast sendet.
    /// </summary>
    internal sealed class UInt16BroadcastTask : BroadcastableTask<ushort>
    {
        public UInt16BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params ushort[] values) :
            base(id, port, parameterId, values)
        {
        }
        /// <summary>
        /// A single value goes to the base constructor, which wraps it in a one-element array.
        /// </summary>
        public UInt16BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, ushort value) :
            base(id, port, parameterId, value)
        {
        }
        /// <summary>
        /// Each short is cast to ushort; in an unchecked context the bits are kept, so -1 becomes
        /// 65535.
        /// </summary>
        public UInt16BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params short[] values) :
            this(id, port, parameterId, Array.ConvertAll(values, value => (ushort)value))
        { }
        /// <summary>
        /// The value is wrapped in a short array so it goes through the converting constructor
        /// above.
        /// </summary>
        public UInt16BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, short value) :
            this(id, port, parameterId, new short[] { value })
        { }

        public override bool Transfer()
        {
            try
            {
                // The parameter id is passed as a ushort, and the whole Values array goes out in
                // one broadcast.
                RdmCMessages.Broadcast(this.Identifier.RdmUniqueId, this.Port, (ushort)this.ParameterId, this.Values, this.Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                // Broadcast errors are not passed on; false is the only sign of a failed send.
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Überträgt eine RDM-konforme Nachricht die 32-Bit unsigned bzw. signed Datentyp benutzt nonblocking über einen Broadcast sendet.
    /// </summary>
    internal sealed class UInt32BroadcastTask : BroadcastableTask<uint>
    {
        public UInt32BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params uint[] values) :
            base(id, port, parameterId, values)
        {
        }
        public UInt32BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, uint value) :
            base(id, port, parameterId, value)
        {
        }
        /// <summary>
        /// Each int is cast to uint; in an unchecked context -1 becomes 4294967295.
        /// </summary>
        public UInt32BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params int[] values) :
            this(id, port, parameterId, Array.ConvertAll(values, value => (uint)value)) 
        { }
        public UInt32BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, int value) :
            this(id, port, parameterId, new int[] {value})
        { }

        public override bool Transfer()
        {
            try
            {
                // The same call as in the 16-bit task, here with a uint array.
                RdmCMessages.Broadcast(this.Identifier.RdmUniqueId, this.Port, (ushort)this.ParameterId, this.Values, this.Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Überträgt eine RDM-konforme Nachricht die 8-Bit unsigned bzw. signed Datentyp benutzt nonblocking über einen Broadcast sendet.
    /// </summary>
    internal sealed class UInt8BroadcastTask : BroadcastableTask<byte>
    {
        public UInt8BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, byte value) :
            base(id, port, parameterId, value)
        {
        }
        public UInt8BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params byte[] values):
            base(id, port, parameterId, values)
        {
        }
        /// <summary>
        /// new[] { value } is inferred as sbyte[], so this goes through the sbyte-array constructor
        /// below and not the byte one.
        /// </summary>
        public UInt8BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, sbyte value) :
            this(id, port, parameterId, new[] { value })
        {
        }
        /// <summary>
        /// Each sbyte is cast to byte; in an unchecked context -128 becomes 128.
        /// </summary>
        public UInt8BroadcastTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params sbyte[] values) :
            this(id, port, parameterId, Array.ConvertAll(values, value => (byte)value))
        {
        }

        public override bool Transfer()
        {
            try
            {
                RdmCMessages.Broadcast(this.Identifier.RdmUniqueId, this.Port, (ushort)this.ParameterId, this.Values, this.Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                // As in the other tasks, any exception ends in false rather than escaping
                // Transfer.
                return false;
            }

            return true;
        }
    }
}
