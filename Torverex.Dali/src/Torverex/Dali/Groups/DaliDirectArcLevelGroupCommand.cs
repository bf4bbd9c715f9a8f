/*
 * Applies a direct arc level to one DALI group's device and queues a matching compensation entry.
 * Main resolves the target device for the scheme and logs the returned message as an error if that
 * fails.
 */
using System;
using Torverex.Base.Logging;
using Torverex.Contracts.Internal;
using log4net;

namespace Torverex.Dali.Groups
{
    public class DaliDirectArcLevelGroupCommand : DaliGroupManagerCommand
    {
        internal readonly byte _ArcLevel;

        internal readonly uint _DaliDeviceGroupNr;

        private readonly Guid _rJob;

        internal DaliDirectArcLevelGroupCommand(IDua serverCommunication, Guid daliSchemeGuid, Guid rJob, byte arcLevel, uint daliDeviceGroupNr)
          : base(serverCommunication, daliSchemeGuid, Log.DaliLogger)
        {
            this._ArcLevel = arcLevel;
            this._DaliDeviceGroupNr = daliDeviceGroupNr;
            this._rJob = rJob;
        }

        internal override void Main()
        {
            string errorMessage;
            GroupCommandLogLevel timerLogLevel;
            DaliDevice targetDaliDevice;
            if (!this.TryCheckAndGetCommandTarget(out errorMessage, out timerLogLevel, this._SchemeGuid, out targetDaliDevice))
            {
                _notify.Error((object)errorMessage);
            }
            else
            {
                // The device's group number must be nonzero and equal the stored one; otherwise
                // Main returns without logging or changing anything.
                if (targetDaliDevice.GroupNr == 0U || targetDaliDevice.GroupNr != this._DaliDeviceGroupNr)
                    return;
                // The device keeps a percentage, converted from the arc byte through its current
                // dimming curve.
                targetDaliDevice.ArcLevel = DaliGeneric.ConvertArcByteToPercent(targetDaliDevice.CurrentDimmingCurve, this._ArcLevel, false);
                // The entry carries the raw arc byte rather than the percentage, together with the
                // job id.
                GroupManager.AddCompensationEntry(new DaliInstantGroupCommand(this._SchemeGuid, DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, (uint)this._ArcLevel, this._rJob, true));
            }
        }
    }
}
