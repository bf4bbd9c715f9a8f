using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>StoreDtrAsFastFadeTime</c> (OpCode 32 - EXTCommand 228).
    /// </summary>
    internal class Std1Type6StoreDtrAsFastFadeTime: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6StoreDtrAsFastFadeTime"/> class.
        /// </summary>
        public Std1Type6StoreDtrAsFastFadeTime(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            // Same address encoding as the other Type-6 commands, with standard command mode.
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Extended number 228 in hex; the base gets false for the register flag and IsUsingDtr
            // is not set.
            StdOpCode = 0xE4;      // std 32 = opcode 228
        }

        #endregion // Constructors
    }
}
