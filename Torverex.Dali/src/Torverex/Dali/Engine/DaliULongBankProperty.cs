/*
 * Unsigned 64-bit property that also records where its value sits in a memory bank: bank index,
 * first cell, cell count and byte order, all settable afterwards. Bounding and conversion come
 * unchanged from DaliULongProperty.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    internal class DaliULongBankProperty : DaliULongProperty, IDaliBankProperty
    {
        #region Constructors.

        /// <summary>
        /// Only the core arguments are forwarded, so instanceNo and params keep the base defaults
        /// of 255 and null.
        /// </summary>
        public DaliULongBankProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, ulong value,
            ulong minValue, ulong maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, byte bankIndex, byte cellIndex,
            byte cellCount, ByteOrder byteOrder, bool enableExternalChangeEvent) : base(parent, id, state, setterType, getterType, value, minValue, maxValue, priority,
            expirationTimeRangeInMs, enableExternalChangeEvent)
        {
            BankIndex = bankIndex;
            CellIndex = cellIndex;
            CellCount = cellCount;
            ByteOrder = byteOrder;
        }

        /// <summary>
        /// Leaves the bank fields at their defaults: zero indexes and count, and ByteOrder's
        /// default enum value.
        /// </summary>
        public DaliULongBankProperty(string id, ulong value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent) : base(id, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent)
        {
        }

        #endregion

        #region Properties.

        public byte BankIndex { get; set; }

        public byte CellIndex { get; set; }

        public byte CellCount { get; set; }

        public ByteOrder ByteOrder { get; set; }

        #endregion
    }
}
