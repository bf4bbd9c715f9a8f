/*
 * Base for DALI interfaces that sit between a DALI line engine and a controller. Frames the engine
 * wants to send are rebuilt as controller frames and passed to the subclass's
 * SendDaliCommandFrame. Subclasses report incoming frames through OnDaliCommandFrameReceived, and
 * rescan requests are re-raised as NeedDeviceRescan.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali
{
    internal abstract class DaliInterface : IDaliInterface, IDaliLineEngineObserver
    {
        protected DaliInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
        {
            Device = systemDevice;
            LiveInterface = liveInterface;
        }

        public ISystemDevice Device { get; }

        public ILiveDevice LiveInterface { get; }

        public abstract void SendDaliCommandFrame(IDaliCommandFrame commandFrame);

        public event EventHandler<ValueEventArgs<IDaliCommandFrame>> DaliCommandFrameReceived;
        public void OnNeedDeviceRescan(object sender)
        {
            // The sender argument is ignored, so subscribers always see this interface as the
            // sender and get empty event args.
            this.NeedDeviceRescan?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler<EventArgs> NeedDeviceRescan;

        protected virtual void OnDaliCommandFrameReceived(ValueEventArgs<IDaliCommandFrame> e)
        {
            DaliCommandFrameReceived?.Invoke(this, e);
        }

        void IDaliLineEngineObserver.OnSendDaliFrameToController(Guid lineId, IDaliCommandFrame commandFrame)
        {
            // Only the first three data bytes are copied, so the engine's frame must carry at
            // least three Data entries or indexing throws. The priority is narrowed to a byte.
            SendDaliCommandFrame(DaliInterfaceCommandFrame.CreateToControllerFrame(commandFrame.LineNo,
                commandFrame.Data[0], commandFrame.Data[1], commandFrame.Data[2],
                commandFrame.BitCount, commandFrame.SendTwice, (byte) commandFrame.CommandPriority));
        }
    }
}
