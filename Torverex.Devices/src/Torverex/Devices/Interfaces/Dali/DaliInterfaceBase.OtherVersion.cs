/*
 * Bridges a DALI line engine and a concrete DALI controller: frames the engine hands over through
 * IDaliLineEngineObserver are rebuilt as controller frames and passed to the subclass's
 * SendDaliCommandFrame. Subclasses report incoming frames through OnDaliCommandFrameReceived and
 * ask for rescans through RaiseNeedDeviceRescan.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Dali.Engine;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// Base implementation of a DALI interface.
    /// </summary>
    internal abstract class DaliInterfaceBase : IDaliInterface, IDaliLineEngineObserver
    {
        private readonly ISystemDevice _device;
        private readonly LiveDevice _liveInterface;
        
        public event EventHandler<ValueEventArgs<IDaliCommandFrame>> DaliCommandFrameReceived;
        public event EventHandler<EventArgs> NeedDeviceRescan;

        protected DaliInterfaceBase(ISystemDevice device, LiveDevice liveInterface)
        {
            this._device = device;
            this._liveInterface = liveInterface;
        }

        public ISystemDevice Device => this._device;

        public LiveDevice LiveInterface => this._liveInterface;

        public void RaiseNeedDeviceRescan(object sender)
        {
            // The delegate is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a NullReferenceException; this object is always the sender.
            var handler = this.NeedDeviceRescan;

            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDaliCommandFrameReceived(ValueEventArgs<IDaliCommandFrame> e)
        {
            var handler = this.DaliCommandFrameReceived;

            handler?.Invoke(this, e);
        }
        
        public abstract void SendDaliCommandFrame(IDaliCommandFrame commandFrame);

        /// <summary>
        /// The badge is not used; the frame is rebuilt from its line number, first three data
        /// bytes, bit count, send-twice flag and priority narrowed to a byte, so Data must hold at
        /// least three bytes or indexing throws.
        /// </summary>
        void IDaliLineEngineObserver.OnSendDaliFrameToController(Guid badge, IDaliCommandFrame commandFrame)
        {
            this.SendDaliCommandFrame(DaliInterfaceCommandFrame.CreateToControllerFrame(commandFrame.LineNo, commandFrame.Data[0],  commandFrame.Data[1],  commandFrame.Data[2], commandFrame.BitCount, commandFrame.SendTwice, (byte)commandFrame.CommandPriority));
        }
    }
}
