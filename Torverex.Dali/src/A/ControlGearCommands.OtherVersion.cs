/*
 * Defines one sealed command type per operation. Each type adds only a constructor, which passes a
 * fixed protocol, mode, flag, priority and two numeric settings to DaliCommandBase and then
 * assigns its J, D, K or M members. Two shapes recur. Addressed commands take an address type and
 * byte, turn them into J through the base helper GetDaliAddress, and set D to 192, 195 or 197.
 * Unaddressed commands set M to a per-class value, D to 255, and K to zero, a caller's byte or, in
 * VerifyShortAddressCommand, an address.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    /// <summary>
    /// Template for the addressed queries below: Destination mode, false, Priority5, 0 and 24 go to
    /// the base constructor, and from class to class only the literal after D = 192 changes.
    /// </summary>
    internal sealed class QueryLightSourceTypeCommand : DaliCommandBase
    {
        public QueryLightSourceTypeCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            // The address type and byte reach GetDaliAddress as given, together with a fixed true;
            // this constructor checks neither, so any validation of the address rests with that
            // helper.
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 159;
            K = 1;
        }

    }

    /// <summary>
    /// Same construction as QueryLightSourceTypeCommand, with 152 where that class has 159.
    /// </summary>
    internal sealed class QueryContentDtrCommand : DaliCommandBase
    {
        public QueryContentDtrCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 152;
            K = 1;
        }

    }

    /// <summary>
    /// Same construction as QueryLightSourceTypeCommand, with 156 in place of 159.
    /// </summary>
    internal sealed class QueryContentDtr1Command : DaliCommandBase
    {
        public QueryContentDtr1Command(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 156;
            K = 1;
        }

    }

    /// <summary>
    /// Same construction as QueryContentDtr1Command, except for 157 in place of 156.
    /// </summary>
    internal sealed class QueryContentDtr2Command : DaliCommandBase
    {
        public QueryContentDtr2Command(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 157;
            K = 1;
        }

    }

    /// <summary>
    /// Same construction as QueryLightSourceTypeCommand, with 145 in place of 159.
    /// </summary>
    internal sealed class QueryControlGearPresentCommand : DaliCommandBase
    {
        public QueryControlGearPresentCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 145;
            K = 1;
        }

    }

    /// <summary>
    /// Shares the base settings and the J and D assignments of the other addressed queries, but
    /// assigns K once, to 160, with no further K assignment.
    /// </summary>
    internal sealed class QueryActualLevelCommand : DaliCommandBase
    {
        public QueryActualLevelCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 160;
        }

    }

    /// <summary>
    /// Built like QueryActualLevelCommand with a single K assignment, here 161.
    /// </summary>
    internal sealed class QueryMaxLevelCommand : DaliCommandBase
    {
        public QueryMaxLevelCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 161;
        }

    }

    /// <summary>
    /// A single K assignment of 149; otherwise identical to QueryActualLevelCommand.
    /// </summary>
    internal sealed class QueryResetStateCommand : DaliCommandBase
    {
        public QueryResetStateCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 149;
        }

    }

    /// <summary>
    /// A single K assignment of 155; otherwise identical to QueryActualLevelCommand.
    /// </summary>
    internal sealed class QueryPowerFailureCommand : DaliCommandBase
    {
        public QueryPowerFailureCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 155;
        }

    }

    /// <summary>
    /// Follows the QueryLightSourceTypeCommand pattern with 150, but the next assignment to K is 0
    /// where the others use 1.
    /// </summary>
    internal sealed class QueryMissingShortAddressCommand : DaliCommandBase
    {
        public QueryMissingShortAddressCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 150;
            K = 0;
        }

    }

    /// <summary>
    /// Same construction as QueryLightSourceTypeCommand, with 153 in place of 159.
    /// </summary>
    internal sealed class QueryDeviceTypeCommand : DaliCommandBase
    {
        public QueryDeviceTypeCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 153;
            K = 1;
        }

    }

    /// <summary>
    /// A single K assignment of 148; otherwise identical to QueryActualLevelCommand.
    /// </summary>
    internal sealed class QueryLimitErrorCommand : DaliCommandBase
    {
        public QueryLimitErrorCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 148;
        }

    }

    /// <summary>
    /// Same construction as QueryLightSourceTypeCommand with 194; the Middle and Low variants below
    /// use 195 and 196.
    /// </summary>
    internal sealed class QueryRandomAddressHighCommand : DaliCommandBase
    {
        public QueryRandomAddressHighCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 194;
            K = 1;
        }

    }

    /// <summary>
    /// Low member of the random-address trio, with 196; otherwise built the same way.
    /// </summary>
    internal sealed class QueryRandomAddressLowCommand : DaliCommandBase
    {
        public QueryRandomAddressLowCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 196;
            K = 1;
        }

    }

    /// <summary>
    /// Middle member of the trio, with 195, which lies numerically between High's 194 and Low's
    /// 196.
    /// </summary>
    internal sealed class QueryRandomAddressMiddleCommand : DaliCommandBase
    {
        public QueryRandomAddressMiddleCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 195;
            K = 1;
        }

    }

    /// <summary>
    /// Takes no address: M is set to 187, D to 255 and K to 0, and the base constructor gets
    /// Destination mode with Priority2 instead of the Priority5 used by the addressed queries.
    /// </summary>
    internal sealed class QueryShortAddressCommand : DaliCommandBase
    {
        public QueryShortAddressCommand()
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 24)
        {
            M = 187;
            D = 255;
            K = 0;
        }
    }

    /// <summary>
    /// A single K assignment of 147; otherwise identical to QueryActualLevelCommand.
    /// </summary>
    internal sealed class QueryLampPowerOnCommand : DaliCommandBase
    {
        public QueryLampPowerOnCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 147;
        }

    }

    /// <summary>
    /// Addressed like the other queries, with K 144, but it is the only addressed query class here
    /// that passes Priority2 to the base constructor instead of Priority5.
    /// </summary>
    internal sealed class QueryStatusCommand : DaliCommandBase
    {
        public QueryStatusCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 144;
        }

    }

    /// <summary>
    /// A single K assignment of 151; otherwise identical to QueryActualLevelCommand.
    /// </summary>
    internal sealed class QueryVersionNumberCommand : DaliCommandBase
    {
        public QueryVersionNumberCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 151;
        }

    }

    /// <summary>
    /// Unaddressed like QueryShortAddressCommand, with M 167, D 255 and K 0, but it passes
    /// ExplicitModeType.None, true as the third argument, and Priority2.
    /// </summary>
    internal sealed class RandomiseCommand : DaliCommandBase
    {
        public RandomiseCommand()
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
        {
            M = 167;
            D = 255;
            K = 0;
        }

    }

    /// <summary>
    /// Same base settings and J and D pattern as the addressed queries, with a single K assignment
    /// of 197.
    /// </summary>
    internal sealed class ReadMemoryLocationCommand : DaliCommandBase
    {
        public ReadMemoryLocationCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 197;
        }

    }

    /// <summary>
    /// Addressed through GetDaliAddress with D 192 and K 32. Unlike the queries, it passes
    /// ExplicitModeType.None, true and Priority2 to the base constructor, the same settings as
    /// ConfigurationCommand41, ConfigurationCommand42 and StoreDtrAsShortAddressCommand.
    /// </summary>
    internal sealed class ResetCommand : DaliCommandBase
    {
        public ResetCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 32;
        }

    }

    /// <summary>
    /// Unaddressed, with ExplicitModeType.None, false and Priority2: M 177 and D 255 are fixed, and
    /// the caller's byte goes to K unchecked here; for example, new SearchAddressHighCommand(18)
    /// ends with M 177, D 255 and K 18.
    /// </summary>
    internal sealed class SearchAddressHighCommand : DaliCommandBase
    {
        public SearchAddressHighCommand(byte value)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
        {
            M = 177;
            D = 255;
            K = value;
        }
    }

    /// <summary>
    /// Same as SearchAddressHighCommand, except that M is 181.
    /// </summary>
    internal sealed class SearchAddressLowCommand : DaliCommandBase
    {
        public SearchAddressLowCommand(byte value)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
        {
            M = 181;
            D = 255;
            K = value;
        }
    }

    /// <summary>
    /// Same as SearchAddressHighCommand, except that M is 179, between High's 177 and Low's 181.
    /// </summary>
    internal sealed class SearchAddressMiddleCommand : DaliCommandBase
    {
        public SearchAddressMiddleCommand(byte value)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
        {
            M = 179;
            D = 255;
            K = value;
        }
    }

    /// <summary>
    /// Addressed, but with ExplicitModeType.None, false and Priority5. D is 195 and K is whatever
    /// DaliInpCommand returns for the caller's value, so any conversion or checking of that byte
    /// happens in DaliInpCommand.
    /// </summary>
    internal sealed class SetDtr1Command : DaliCommandBase
    {
        public SetDtr1Command(DaliAddressType addressType, byte address, byte value)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 195;
            K = DaliInpCommand(value);
        }
    }

    /// <summary>
    /// Addressed with D 192 and K 41, using the None, true, Priority2 base settings it shares with
    /// ResetCommand.
    /// </summary>
    internal sealed class ConfigurationCommand41 : DaliCommandBase
    {
        public ConfigurationCommand41(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 41;
        }
    }

    /// <summary>
    /// Identical to ConfigurationCommand41, except that K is 42.
    /// </summary>
    internal sealed class ConfigurationCommand42 : DaliCommandBase
    {
        public ConfigurationCommand42(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 42;
        }
    }

    /// <summary>
    /// Mirrors SetDtr1Command with D 197 instead of 195, and passes true rather than false as the
    /// base constructor's third argument.
    /// </summary>
    internal sealed class SetDtr2Command : DaliCommandBase
    {
        public SetDtr2Command(DaliAddressType addressType, byte address, byte value)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority5, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 197;
            K = DaliInpCommand(value);
        }
    }

    /// <summary>
    /// Addressed with D 192 and K 128, under the None, true, Priority2 base settings it shares with
    /// ResetCommand.
    /// </summary>
    internal sealed class StoreDtrAsShortAddressCommand : DaliCommandBase
    {
        public StoreDtrAsShortAddressCommand(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, true, CommandPriority.Priority2, 0, 24)
        {
            J = GetDaliAddress(addressType, address, true);
            D = 192;
            K = 128;
        }
    }

    /// <summary>
    /// Unaddressed, with M 161, D 255 and K 0. It passes ExplicitModeType.None, false and
    /// Priority5, whereas every other unaddressed class here passes Priority2.
    /// </summary>
    internal sealed class TerminateCommand : DaliCommandBase
    {
        public TerminateCommand()
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority5, 0, 24)
        {
            M = 161;
            D = 255;
            K = 0;
        }

    }

    /// <summary>
    /// Sets M 185 and D 255 like the other unaddressed classes, but puts an address into K: the
    /// short address goes through GetDaliAddress as DaliAddressType.Single, and this constructor
    /// leaves J untouched. The base constructor gets Destination mode and Priority2.
    /// </summary>
    internal sealed class VerifyShortAddressCommand : DaliCommandBase
    {
        public VerifyShortAddressCommand(byte shortAddress)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.Destination, false, CommandPriority.Priority2, 0, 24)
        {
            M = 185;
            D = 255;
            K = GetDaliAddress(DaliAddressType.Single, shortAddress, true);
        }
    }

    /// <summary>
    /// Unaddressed, with M 171, D 255 and K 0, under None, false and Priority2, the same base
    /// settings as the SearchAddress classes.
    /// </summary>
    internal sealed class WithdrawCommand : DaliCommandBase
    {
        public WithdrawCommand()
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
        {
            M = 171;
            D = 255;
            K = 0;
        }

    }

    /// <summary>
    /// Same base settings as WithdrawCommand: M 199 and D 255 are fixed, and the caller's byte is
    /// assigned to K with no check in this constructor.
    /// </summary>
    internal sealed class WriteMemoryLocationCommand : DaliCommandBase
    {
        public WriteMemoryLocationCommand(byte value)
            : base(DaliProtocolType.DaliStandard, DaliCommandBase.ExplicitModeType.None, false, CommandPriority.Priority2, 0, 24)
        {
            M = 199;
            D = 255;
            K = value;
        }
    }
}
