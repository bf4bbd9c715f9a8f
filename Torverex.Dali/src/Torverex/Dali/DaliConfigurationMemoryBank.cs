using System.Collections.Generic;
using Torverex.Contracts.Dali;

namespace Torverex.Dali
{
    /// <summary>
    /// The cells of one memory bank of a <see cref="DaliDeviceConfiguration"/>, keyed by address.
    /// </summary>
    public class DaliConfigurationMemoryBank : IMemoryBank
    {
        #region Fields
        private readonly Dictionary<byte, byte> _values = new Dictionary<byte, byte>();
        #endregion Fields

        #region Properties
        public IReadOnlyDictionary<byte, byte> Values
        {
            get { return _values; }
        }
        #endregion Properties

        #region Methods
        public void SetValue(byte address, byte value)
        {
            _values[address] = value;
        }

        public bool RemoveAddress(byte address)
        {
            return _values.Remove(address);
        }

        public bool GetValue(byte address, out byte value)
        {
            return _values.TryGetValue(address, out value);
        }

        public int GetCount()
        {
            return _values.Count;
        }
        #endregion Methods
    }
}
