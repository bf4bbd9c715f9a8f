/*
 * Describes a DALI line. Command frames go out through SendDaliCommandFrame, and received frames
 * and requests for a device rescan come back as events.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    public interface IDaliInterface : IFunctionalInterface
    {
        event EventHandler<ValueEventArgs<IDaliCommandFrame>> DaliCommandFrameReceived;

        event EventHandler<EventArgs> NeedDeviceRescan;

        void SendDaliCommandFrame(IDaliCommandFrame commandFrame);
    }
}
