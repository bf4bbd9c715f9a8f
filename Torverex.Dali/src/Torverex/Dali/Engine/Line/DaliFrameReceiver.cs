using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// First stop of every frame that reaches the line engine. In wiring matrix (simulator) mode the
    /// line's devices read the forward frames and answer them; otherwise a frame goes on to the next
    /// handler (the transmitter, which waits for answers), and event frames of input devices are
    /// raised as input signals.
    /// </summary>
    internal sealed class DaliFrameReceiver
    {
        #region Fields

        private readonly DaliLineEngine _lineEngine;
        private readonly AllDevices _devices;
        private DaliTransmitter _nextHandler;

        #endregion

        #region Constructors

        public DaliFrameReceiver(DaliLineEngine lineEngine, AllDevices devices, string name)
        {
            _lineEngine = lineEngine ?? throw new ArgumentNullException(nameof(lineEngine));
            _devices = devices ?? throw new ArgumentNullException(nameof(devices));
            Name = name;
        }

        #endregion

        #region Properties

        public string Name { get; }

        #endregion

        #region Public methods

        public void RegisterNextHandler(DaliTransmitter nextHandler)
        {
            _nextHandler = nextHandler;
        }

        /// <summary>
        /// Handles one received frame; <paramref name="isBusSimulation"/> is true when the line's
        /// devices are to answer it.
        /// </summary>
        public void ProcessReceivedFrame(IDaliCommandFrame frame, bool isBusSimulation)
        {
            if (frame == null) return;

            if (isBusSimulation)
            {
                _devices.InterpretForwardFrame(frame);
                return;
            }

            if (frame.BitCount == 24 && frame.ReflectionState != BusReflectionState.Echo)
            {
                _devices.OnInputEventFrame(frame);
            }

            _nextHandler?.OnFrameReceived(frame);
        }

        public void Clear()
        {
            _nextHandler = null;
        }

        #endregion
    }
}
