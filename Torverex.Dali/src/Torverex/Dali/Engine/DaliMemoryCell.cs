namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Represents a memory cell within a memory bank of a DALI based device instance.
    /// </summary>
    internal class DaliMemoryCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DaliMemoryCell"/> class.
        /// </summary>
        /// <param name="value">Initial value of new memory cell instance.</param>
        /// <param name="isReadOnly">true to indicate if the cell is read only by default, otherwise false.</param>
        public DaliMemoryCell(byte? value, bool isReadOnly)
        {
            Value = value;
            IsReadOnly = isReadOnly;
        }

        public bool IsReadOnly { get; set; }
        
        public bool DoRead { get; set; }

        /// <summary>
        /// A pending value always counts as modified while the device value is unknown.
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (ModifyValue == null)
                    return false;
                return (Value == null || (int)(Value) != (int)(ModifyValue));
            }
        }

        public byte? Value { get; set; }

        public byte? ModifyValue { get; set; }

        /// <summary>
        /// IsReadOnly and DoRead are kept, so the cell is read again under the same rules.
        /// </summary>
        public void Reset()
        {
            this.Value = null;
            this.ModifyValue = null;
        }
    }
}
