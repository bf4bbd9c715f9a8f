/*
 * Holds one memory byte as a known value plus an optional pending value. The bank searches treat a
 * null Value as not yet read, and a ModifyValue that differs from Value marks a cell awaiting
 * transmission.
 */
namespace EvbeBex.Dali
{
    internal sealed class MemoryCell
    {
        public MemoryCell(byte? data, bool readOnly)
        {
            Value = data;
            IsReadOnly = readOnly;
        }
        private bool _isReadOnly;
        private bool _doRead;
        private byte? _data;
        private byte? _modifyData;

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => _isReadOnly = value;
        }

        public bool DoRead
        {
            get => _doRead;
            set => _doRead = value;
        }

        /// <summary>
        /// When true, data has been changed locally, and should be transmitted to the device
        /// </summary>
        public bool CheckModify => ModifyValue.HasValue && (Value != ModifyValue.Value);

        public byte? Value
        {
            get => _data;
            set => _data = value;
        }

        public byte? ModifyValue
        {
            get => _modifyData;
            set => _modifyData = value;
        }

        /// <summary>
        /// Clears both values but keeps IsReadOnly and DoRead, so the searches that skip known
        /// values pick a cleared cell up again.
        /// </summary>
        public void ClearValues()
        {
            Value = default(byte?);
            ModifyValue = default(byte?);
        }
    }
}
