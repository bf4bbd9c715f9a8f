using System.Collections.Generic;
using System.Linq;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Automatic addressing (IEC 62386-102): the gears pick random addresses, the lowest one is found
    /// by a binary search with COMPARE, gets the next free short address and is withdrawn, until no
    /// gear answers any more.
    /// </summary>
    internal sealed class AdressingTaskItem : EngineTaskItemBase
    {
        #region Constants

        /// <summary>
        /// <see cref="DaliAddressType.Broadcast"/>: every gear of the line gets a new short address;
        /// otherwise only the gears without one.
        /// </summary>
        public const string ParamAddressType = "AddressType";

        private const uint MaxSearchAddress = 0xFFFFFF;

        #endregion

        #region Constructors

        public AdressingTaskItem(DaliLineEngine lineEngine)
            : base(lineEngine)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Number of gears that got a short address in the last run.
        /// </summary>
        public int AddressedCount { get; private set; }

        /// <summary>
        /// True when gears were left without a short address because all 64 were taken.
        /// </summary>
        public bool OutOfShortAddresses { get; private set; }

        #endregion

        #region Protected methods

        protected override IEnumerable<DaliTransaction> CreateSteps(TaskParameters parameters)
        {
            AddressedCount = 0;
            OutOfShortAddresses = false;
            bool addressAll = GetParameter(ParamAddressType, DaliAddressType.Undefined) == DaliAddressType.Broadcast;

            var usedAddresses = new HashSet<byte>();
            if (addressAll)
            {
                yield return CreateTransaction(new Std1Dtr0(0xFF), new Std1SetShortAddressFromDtr0(DaliAddressType.Broadcast, 0));

                foreach (var device in LineEngine.Devices.DeviceList.Where(d => d.ProtocolType == DaliProtocolType.DaliStandard).ToList())
                {
                    LineEngine.Devices.RemoveDevice(device);
                }
            }
            else
            {
                foreach (var device in LineEngine.Devices.DeviceList.Where(d => d.ProtocolType == DaliProtocolType.DaliStandard && d.HasShortAddress))
                {
                    usedAddresses.Add(device.ShortAddress);
                }
            }

            yield return CreateTransaction(new Std1Terminate(),
                new Std1Initialise(addressAll ? DaliAddressType.Broadcast : DaliAddressType.Unaddressed, 0),
                new Std1Randomise(),
                new DelayCommand(DaliProtocolType.DaliStandard, 100));

            while (true)
            {
                var anyLeft = CreateSearchTransaction(MaxSearchAddress);
                yield return anyLeft;

                if (!anyLeft.IsAnswered(3)) break;

                uint low = 0;
                uint high = MaxSearchAddress;
                while (low < high)
                {
                    uint middle = (low + high) / 2;
                    var compare = CreateSearchTransaction(middle);
                    yield return compare;

                    if (compare.IsAnswered(3))
                        high = middle;
                    else
                        low = middle + 1;
                }

                byte shortAddress = 0;
                while (shortAddress < 64 && usedAddresses.Contains(shortAddress)) shortAddress++;

                if (shortAddress >= 64)
                {
                    OutOfShortAddresses = true;
                    break;
                }

                var program = CreateTransaction(
                    new Std1SearchAddressH((byte)(low >> 16)),
                    new Std1SearchAddressM((byte)(low >> 8)),
                    new Std1SearchAddressL((byte)low),
                    new Std1ProgramShortAddress(shortAddress),
                    new Std1VerifyShortAddress(shortAddress),
                    new Std1Withdraw());
                program.MaximumRetries = 1;
                yield return program;

                if (!program.IsAnswered(4)) continue;

                usedAddresses.Add(shortAddress);
                AddressedCount++;
                var addressed = new DaliDevice(DaliProtocolType.DaliStandard, shortAddress, low, LineEngine.Id, DaliDeviceState.Online, false, false, DaliDeviceType.StdBallast)
                {
                    IsScanPending = true
                };
                LineEngine.Devices.AddDevice(addressed);
            }

            yield return CreateTransaction(new Std1Terminate());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets the search address and sends COMPARE (index 3): a gear in initialisation whose random
        /// address is at or below it answers YES; silence is a plain NO, not sent again.
        /// </summary>
        private DaliTransaction CreateSearchTransaction(uint searchAddress)
        {
            var transaction = CreateTransaction(
                new Std1SearchAddressH((byte)(searchAddress >> 16)),
                new Std1SearchAddressM((byte)(searchAddress >> 8)),
                new Std1SearchAddressL((byte)searchAddress),
                new Std1Compare());
            transaction.MaximumRetries = 0;
            return transaction;
        }

        #endregion
    }
}
