using Torverex.Base;
using Torverex.Base.Interfaces;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Base.Interfaces;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// special value type of byte with several additional values to fit in DALI bank configuration
    /// </summary>
    internal class DaliByteBankProperty : DaliByteProperty, IDaliBankProperty
    {
        /// <summary>
        /// Initializes a DaliByteBankProperty
        /// </summary>
        /// <param name="parent">specifies the parent of this instance</param>
        /// <param name="id">specifies a unique: group + property id</param>
        /// <param name="state">sets the property state</param>
        /// <param name="setterType">specifies the dali setter command sequence type</param>
        /// <param name="getterType">specifies the dali getter command sequence type</param>
        /// <param name="value">sets the current value of the property</param>
        /// <param name="minValue">sets the minimal value of this instance</param>
        /// <param name="maxValue">sets the maximal value of this instance</param>
        /// <param name="priority">specifies the common update rate of the related event (low, medium, high)</param>
        /// <param name="expirationTimeRangeInMs">sets the expiration range of the cached value in milliseconds. If zero, the property is not cached</param>
        /// <param name="bankIndex">sets the dali storage bank index. Specifies the memory bank number which contains the value</param>
        /// <param name="cellIndex">sets the cell index of the bank memory. Specifies the first byte (cell) of the bank memory. (Example: 0:GTIN1, 1:GTIN2, ..., Date of manufacturing: last byte)</param>
        /// <param name="enableExternalChangeEvent">enables or disables notification of external property changes. External means that the property is not changed by the configurator.</param>
        public DaliByteBankProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, byte value, byte minValue, byte maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, byte bankIndex, byte cellIndex, bool enableExternalChangeEvent)
            : base(parent, id, state, setterType, getterType, value, minValue, maxValue, priority, expirationTimeRangeInMs, enableExternalChangeEvent)
        {
            // Bank properties always start as a single cell in most-significant-byte order;
            // callers widen CellCount afterwards for multi-byte values.
            BankIndex = bankIndex;
            CellIndex = cellIndex;
            // A count of 1 means the value is one byte at CellIndex; with more cells, ByteOrder
            // decides how the bytes join into one value.
            CellCount = 1;
            ByteOrder = ByteOrder.MostSignificantByte;
        }

        /// <summary>
        /// initializes an instance depending on a specified value
        /// </summary>
        /// <param name="id">specifies a unique group + property id</param>
        /// <param name="value">specifies the current and start value of the property</param>
        /// <param name="priority">specifies the common update rate of the related event (low, medium, high)</param>
        /// <param name="expirationTimeRangeInMs">sets the expiration range of the cached value in milliseconds. If zero, the property is not cached</param>
        /// <param name="enableExternalChangeEvent">enables or disables notification of external property changes. External means that the property is not changed by the configurator.</param>
        public DaliByteBankProperty(string id, byte value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent)
            : base(id, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent)
        {
        }

        /// <summary>
        /// Gets or sets the bank index, which marks the memory bank number of the value
        /// </summary>
        public byte BankIndex { get; set; }

        /// <summary>
        /// Gets or sets the cell index, which marks the first cell (byte) of the value in the memory bank
        /// </summary>
        public byte CellIndex { get; set; }

        /// <summary>
        /// Gets or sets the cell count (byte count) of this bank property. All cells (bytes) are connected as one value.
        /// </summary>
        public byte CellCount { get; set; }

        /// <summary>
        /// Gets or sets the byte order in case of CellCount &gt; 1
        /// </summary>
        public ByteOrder ByteOrder { get; set; }
    }
}
