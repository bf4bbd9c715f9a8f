/*
 * Configuration for a DALI input device as a whole. It derives straight from
 * DaliStdInputConfiguration, so it skips the instance-level poll, priority, filter and resolution
 * properties. It registers only a memory-bank string and a GTIN number, each with an internal
 * setter.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Devices;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public class DaliStdInputDeviceConfiguration : DaliStdInputConfiguration
    {
        readonly ILiveDaliInputDevice thisConfigurable;

        internal DaliStdInputDeviceConfiguration(ILiveDaliInputDevice configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.thisConfigurable = configurable;

            this.RegisterProperty(MemoryBanks);
            this.RegisterProperty(Gtin);
        }

        public static readonly StringPropertyDescriptor MemoryBanks =
           new StringPropertyDescriptor("memoryBanks", PropertyAccess.R, false, "", "");

        /// <summary>
        /// A ulong holds any 14-digit GTIN, since 99,999,999,999,999 is far below its maximum;
        /// unlike MemoryBanks, this one is marked RW.
        /// </summary>
        public static readonly PropertyDescriptor<ulong> Gtin =
           new PropertyDescriptor<ulong>("gtin", PropertyAccess.RW, false, "", 0); // russian doll of a six 8-bit value bank, each of the value being that of every digit of each GTIN-14 character

        #region property setters
        internal void SetMemoryBanks(string memoryBanks)
        {
            base.SetPropertyValueInternal(MemoryBanks, memoryBanks);
        }

        internal void SetGtin(ulong gtin)
        {
            base.SetPropertyValueInternal(Gtin, gtin);
        }
        #endregion
    }
}
