using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETSCENELEVELFROMDTR0</c> (OpCode from 64 to 79).
    /// </summary>
    internal class Std1SetSceneLevelFromDtr0: DaliCommand
    {
        #region Constructors

        /// <summary>
        /// Builds one of sixteen opcodes from the scene number, with the level taken from DTR0.
        /// </summary>
        public Std1SetSceneLevelFromDtr0(DaliAddressType addressType, byte address, byte sceneNo)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // A scene number of 16 or more clears IsValid, after GetAddressByte has set it. The
            // mask keeps the opcode within 0x40 to 0x4F, so 17 becomes 1.
            if (sceneNo >= 16) IsValid = false;
            sceneNo &= 0x0F; // limite ad un valore massimo di 15 (0x0F)
            // The opcode is 64 plus the scene, so scene 0 gives 64 and scene 15 gives 79.
            StdOpCode = (byte)(0x40 + sceneNo);
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
