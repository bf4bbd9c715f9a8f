/*
 * Shared base for a DALI interface on a system device. Frames from the line engine arrive through
 * the observer callback, are rewrapped as controller-bound frames and go to the subclass's
 * SendDaliCommandFrame. Received frames and rescan requests are published to subscribers through
 * two events.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali
{
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Contracts.Internal.Interfaces;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    internal abstract class DaliInterfaceBase : IDaliInterface, IFunctionalInterface, IDaliLineEngineObserver
    {
        public event EventHandler<ValueEventArgs<IDaliCommandFrame>> DaliCommandFrameReceived;

        public event EventHandler<EventArgs> NeedDeviceRescan;

        protected DaliInterfaceBase(ISystemDevice device, ILiveDevice liveInterface)
        {
            this.Device = device;
            this.LiveInterface = liveInterface;
        }

        /// <summary>
        /// The state argument is unused. The handler is copied to a local first, so a subscriber
        /// leaving between the null check and the call cannot cause a null invocation.
        /// </summary>
        public void RaiseNeedDeviceRescan(object state)
        {
            EventHandler<EventArgs> handler = this.NeedDeviceRescan;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void IDaliLineEngineObserver.OnSendDaliFrameToController(Guid lineID, IDaliCommandFrame lineFrame)
        {
            // lineID is ignored and the line comes from the frame's LineNo. Timestamps are zero
            // and the priority passes through a byte. Data must hold at least three bytes.
            this.SendDaliCommandFrame(DaliInterfaceCommandFrame.CreateToControllerFrame(lineFrame.LineNo, lineFrame.Data[0], lineFrame.Data[1], lineFrame.Data[2], lineFrame.BitCount, lineFrame.SendTwice, (byte) lineFrame.CommandPriority));
        }

        protected virtual void OnDaliCommandFrameReceived(ValueEventArgs<IDaliCommandFrame> e)
        {
            EventHandler<ValueEventArgs<IDaliCommandFrame>> handler = this.DaliCommandFrameReceived;
            if (handler != null)
                handler(this, e);
        }

        public abstract void SendDaliCommandFrame(IDaliCommandFrame commandFrame);

        public ISystemDevice Device { get; }

        public ILiveDevice LiveInterface { get; }
    }
}
