namespace Torverex.Dali.Simulator
{
    using System;
    using Torverex.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    /// <summary>
    /// The line side of the simulator: a line engine in wiring matrix mode whose devices are the
    /// simulated ballasts and inputs. Forward frames given to <see cref="DaliFrameToSimulatorResponded"/>
    /// are read by the devices; the bus echo and the devices' backward frame go to the observer.
    /// </summary>
    internal sealed class DaliLineSimulatorEngine : IDisposable
    {
        #region Fields

        private readonly DaliLineEngine _lineEngine;

        #endregion

        #region Constructors

        public DaliLineSimulatorEngine(DaliManager manager, Guid id, bool wiringMatrixMode)
        {
            _lineEngine = new DaliLineEngine(manager, id, wiringMatrixMode);
        }

        #endregion

        #region Properties

        public Guid Id => _lineEngine.Id;

        public byte LineNo
        {
            get => _lineEngine.LineNo;
            set => _lineEngine.LineNo = value;
        }

        public AllDevices Devices => _lineEngine.Devices;

        #endregion

        #region Public methods

        public void RegisterObserver(IDaliLineEngineObserver observer) => _lineEngine.RegisterObserver(observer);

        public void StartEngineThread() => _lineEngine.StartEngineThread();

        public void StopEngineThread() => _lineEngine.StopEngineThread();

        public void Connect(byte lineNo) => _lineEngine.Connect(lineNo);

        public void Disconnect() => _lineEngine.Disconnect();

        /// <summary>
        /// A forward frame that a controller put on the simulated line.
        /// </summary>
        public void DaliFrameToSimulatorResponded(IDaliCommandFrame commandFrame)
        {
            var frame = new DaliCommandFrame(commandFrame.Data[0], commandFrame.Data[1], commandFrame.Data[2], commandFrame.BitCount,
                commandFrame.TimestampInMicros, commandFrame.SendTwice, commandFrame.CommandPriority, commandFrame.ReflectionState,
                commandFrame.TimestampInMs, LineNo, SignalDirection.ToEngine);
            _lineEngine.EnqueueReceivedDaliCommandFrame(frame);
        }

        public void Dispose()
        {
            ((IDisposable)_lineEngine).Dispose();
        }

        #endregion
    }
}
