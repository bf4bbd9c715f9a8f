using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Start the lamp auto calibration process./nError conditions are indicated with the CalibrationReturnCode and the CalibrationStateTe.g. if the main LED is damaged the CalibrationReturnCode will indicate errorThe actual internal 'foreground' calibration will take between 2 and 10 seconds.In this time state flag1 will indicate 1. This flag will be reset to 0 at the end of the internal calibration process and the success
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8StartAutoCalibration : DaliCommand
    {
        /// <summary>
        /// The third base argument is true here, unlike the plain setters. It marks this command as
        /// a configuration command in the same way as the store commands.
        /// </summary>
        public Std1Type8StartAutoCalibration(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xF6 only starts the calibration, which runs for seconds. A caller must poll
            // the status afterwards rather than treat the command's return as completion.
            this.StdOpCode = 0xF6;
        }
    }
}
