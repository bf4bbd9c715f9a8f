/*
 * Extends DX with the location of a memory-bank read: bank index, first cell index, cell count and
 * a byte order.
 */
namespace Torverex.Dali {
  using Torverex.Devices.Contracts.Internal.Dali.Engine;
  using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
  /// <summary>
  /// Provides properties and methods for reading DALI memory banks from devices.
  /// </summary>
  sealed class YX: DX, FW {
    private byte bankIndex;
    private byte cellIndex;
    private byte cellCount;
    private Torverex.Dali.ByteOrder byteOrder;

    /// <summary>
    /// Starts with one cell in MostSignificantByte order; the DX values and flags pass through to
    /// the base.
    /// </summary>
    public YX(TH owner, string name, LH.QH priority, UX.EX first, UX.EX second, byte value1, byte value2, byte value3, LH.XH kind, uint index, byte bankIndex, byte cellIndex, bool flag)
      : base(owner, name, priority, first, second, value1, value2, value3, kind, index, flag) {
      this.BankIndex = bankIndex;
      this.CellIndex = cellIndex;
      this.CellCount = 1;
      this.ByteOrder = Torverex.Dali.ByteOrder.MostSignificantByte;
    }
    /// <summary>
    /// Leaves bank and cell indexes, cell count and byte order at their default values, so
    /// CellCount is 0 here.
    /// </summary>
    public YX(string name, byte value, LH.XH kind, uint index, bool flag)
      : base(name, value, kind, index, flag) {
    }
    public byte BankIndex {
      get { return this.bankIndex; }
      set { this.bankIndex = value; }
    }
    public byte CellIndex {
      get { return this.cellIndex; }
      set { this.cellIndex = value; }
    }
    public byte CellCount {
      get { return this.cellCount; }
      set { this.cellCount = value; }
    }
    public Torverex.Dali.ByteOrder ByteOrder {
      get { return this.byteOrder; }
      set { this.byteOrder = value; }
    }
  }
}
