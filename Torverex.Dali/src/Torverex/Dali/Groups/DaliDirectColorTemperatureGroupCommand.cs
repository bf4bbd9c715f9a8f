/*
 * Applies a direct colour temperature value to one DALI group's device and queues a matching
 * compensation entry. Main resolves the target device for the scheme and logs the returned message
 * as an error if that fails.
 */
using System;
using Torverex.Base.Logging;
using Torverex.Contracts.Internal;
using log4net;

namespace Torverex.Dali.Groups
{
    internal sealed class DaliDirectColorTemperatureGroupCommand : DaliGroupManagerCommand
    {
        internal readonly ushort _colorLevel;
        internal readonly uint _DaliDeviceGroupNr;

        private readonly Guid _rJob;

        /// <summary>
        /// The arcLevel parameter holds the colour temperature value, which is kept in _colorLevel.
        /// </summary>
        internal DaliDirectColorTemperatureGroupCommand(IDua serverCommunication, Guid daliSchemeGuid, Guid rJob, ushort arcLevel, uint daliDeviceGroupNr)
          : base(serverCommunication, daliSchemeGuid, Log.DaliLogger)
        {
            this._colorLevel = arcLevel;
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
                // Devices in group zero or in a different group are skipped silently.
                if (targetDaliDevice.GroupNr == 0U || targetDaliDevice.GroupNr != this._DaliDeviceGroupNr)
                    return;
                // Unlike the arc level command, the value is stored unconverted, and the entry
                // below carries the same number widened to uint.
                targetDaliDevice.ColorTemperature = this._colorLevel;
                GroupManager.AddCompensationEntry(new DaliInstantGroupCommand(this._SchemeGuid, DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature, (uint)this._colorLevel, this._rJob, true));
            }
        }
    }
}
