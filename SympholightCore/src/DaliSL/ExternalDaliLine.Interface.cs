using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

namespace SympholightCore.DaliSL
{
    /// <summary>
    /// The joint between the line engine and the DALI interface of a controller: frames of the
    /// engine go out through <see cref="OnSendDaliFrameToDevice"/>, frames of the controller's line
    /// <see cref="LineNo"/> go to the engine, and the controller's connection state connects and
    /// disconnects the engine.
    /// </summary>
    public partial class ExternalDaliLine
    {
        private LineEngineObserver _lineEngineObserver;

        /// <summary>
        /// Joins the line to line <paramref name="lineNo"/> (zero-based) of a controller's DALI
        /// interface. An interface joined before is let go first.
        /// </summary>
        internal void ConnectInterface(byte lineNo, IDaliInterface daliInterface, IBusInterface busInterface)
        {
            if (daliInterface == null)
            {
                return;
            }

            if (Interface != null)
            {
                DisconnectInterface(Interface);
            }

            LineNo = lineNo;
            Interface = daliInterface;
            BusInterface = busInterface;

            // The engine has one observer; the line registers itself once and re-wraps each frame
            // with its line number for the interface.
            if (_lineEngineObserver == null)
            {
                _lineEngineObserver = new LineEngineObserver(this);
                LineEngine.RegisterObserver(_lineEngineObserver);
            }

            daliInterface.DaliCommandFrameReceived += HandleInterfaceDaliCommandFrameReceived;
            daliInterface.NeedDeviceRescan += LineEngine.OnNeedDeviceRescan;

            if (daliInterface.LiveInterface is IManagedENetInterface managedInterface)
            {
                managedInterface.IsConnectedChanged += OnManagedENetInterfaceConnectedChanged;
                if (managedInterface.IsConnected)
                {
                    OnManagedENetInterfaceConnectedChanged(managedInterface, new ValueChangedEventArgs<bool>(false, true));
                }
            }
            else if (daliInterface.LiveInterface != null && daliInterface.LiveInterface.IsOnline)
            {
                // An interface without a connection of its own (no ENet controller) is connected
                // while it is online.
                OnManagedENetInterfaceConnectedChanged(daliInterface.LiveInterface, new ValueChangedEventArgs<bool>(false, true));
            }
        }

        /// <summary>
        /// Lets the interface go and disconnects the engine. An interface that is not the joined
        /// one is ignored.
        /// </summary>
        internal void DisconnectInterface(IDaliInterface daliInterface)
        {
            if (daliInterface == null || !ReferenceEquals(daliInterface, Interface))
            {
                return;
            }

            daliInterface.DaliCommandFrameReceived -= HandleInterfaceDaliCommandFrameReceived;
            daliInterface.NeedDeviceRescan -= LineEngine.OnNeedDeviceRescan;
            if (daliInterface.LiveInterface is IManagedENetInterface managedInterface)
            {
                managedInterface.IsConnectedChanged -= OnManagedENetInterfaceConnectedChanged;
            }

            OnManagedENetInterfaceConnectedChanged(daliInterface, new ValueChangedEventArgs<bool>(true, false));
            Interface = null;
            BusInterface = null;
        }

        /// <summary>
        /// The interface carries the frames of all lines of its controller; only those of this
        /// line go to the engine.
        /// </summary>
        private void HandleInterfaceDaliCommandFrameReceived(object sender, ValueEventArgs<IDaliCommandFrame> e)
        {
            if (e?.Value == null || LineNo < 0 || e.Value.LineNo != LineNo)
            {
                return;
            }

            LineEngine.OnDaliCommandFrameReceived(sender, e);
        }

        private sealed class LineEngineObserver : IDaliLineEngineObserver
        {
            private readonly ExternalDaliLine _line;

            public LineEngineObserver(ExternalDaliLine line)
            {
                _line = line;
            }

            public void OnSendDaliFrameToController(Guid lineId, IDaliCommandFrame commandFrame)
            {
                _line.OnSendDaliFrameToDevice(commandFrame);
            }
        }
    }
}
