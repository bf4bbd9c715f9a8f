using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Dali;
using Torverex.Contracts.Internal.Scripting;

namespace Torverex.Dali
{
    /// <summary>
    /// Device configuration that a script builds before assigning it to a short address: a set of
    /// named properties (keys of <see cref="DaliDevicePropertyIds"/>) and memory banks. The memory
    /// banks travel to the line engine as one <see cref="DaliDevicePropertyIds.PropIdMemoryBanks"/>
    /// script in the format of <see cref="DaliMemoryBanksScriptEnDeCoder"/>.
    /// </summary>
    public class DaliDeviceConfiguration : IDaliDeviceConfigurationInternal
    {
        #region Fields
        protected readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly Dictionary<byte, IMemoryBank> _memoryBanks = new Dictionary<byte, IMemoryBank>();
        private readonly DaliDeviceTypes _deviceType;
        #endregion Fields

        #region Constructors
        public DaliDeviceConfiguration(DaliDeviceTypes deviceType)
        {
            _deviceType = deviceType;
        }
        #endregion Constructors

        #region Properties
        public DaliDeviceTypes DeviceType
        {
            get { return _deviceType; }
        }

        public IReadOnlyDictionary<byte, IMemoryBank> MemoryBanks
        {
            get { return _memoryBanks; }
        }

        public IReadOnlyDictionary<string, object> Properties
        {
            get { return _properties; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Returns false when the bank exists already.
        /// </summary>
        public bool CreateMemoryBank(byte bankNo)
        {
            if (_memoryBanks.ContainsKey(bankNo))
            {
                return false;
            }
            _memoryBanks[bankNo] = new DaliConfigurationMemoryBank();
            return true;
        }

        public bool RemoveMemoryBank(byte bankNo)
        {
            return _memoryBanks.Remove(bankNo);
        }

        /// <summary>
        /// Returns null when the bank was never created.
        /// </summary>
        public IMemoryBank GetMemoryBank(byte bankNo)
        {
            _memoryBanks.TryGetValue(bankNo, out IMemoryBank memoryBank);
            return memoryBank;
        }

        public string GetMemoryBanksScript()
        {
            var memoryBanks = _memoryBanks.ToDictionary(bank => bank.Key, bank => bank.Value.Values.ToDictionary(cell => cell.Key, cell => cell.Value));
            return DaliMemoryBanksScriptEnDeCoder.MemoryBanksToScript(memoryBanks);
        }

        /// <summary>
        /// Puts the memory banks into the property set, so they are sent with the other properties.
        /// Without banks the property is left out.
        /// </summary>
        public void AssignMemoryBanks()
        {
            if (_memoryBanks.Count == 0)
            {
                _properties.Remove(DaliDevicePropertyIds.PropIdMemoryBanks);
                return;
            }
            _properties[DaliDevicePropertyIds.PropIdMemoryBanks] = GetMemoryBanksScript();
        }
        #endregion Methods
    }
}
