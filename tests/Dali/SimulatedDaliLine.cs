using System;
using System.Diagnostics;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Dali.Simulator;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// A line engine of <see cref="DaliManager"/> wired to a <see cref="DaliLineSimulator"/> the way
    /// the DALI interface joins them: frames the engine sends go onto the simulated line, and what
    /// the line answers (bus echo, backward frames) comes back to the engine.
    /// </summary>
    internal sealed class SimulatedDaliLine : IDisposable
    {
        public const byte LineNo = 1;

        private readonly ControllerSide _controller;
        private readonly LineSide _lineSide;

        public SimulatedDaliLine(TaskManageType taskManageType = TaskManageType.Manual, DaliLineInputType lineInputType = DaliLineInputType.Inactive)
            : this(null, taskManageType, lineInputType)
        {
        }

        /// <summary>
        /// The simulated line on the engine of a line that the core's DALI manager made for a show's DALI bus.
        /// </summary>
        public SimulatedDaliLine(DaliLineEngine engine, TaskManageType taskManageType)
            : this(engine, taskManageType, DaliLineInputType.Inactive)
        {
        }

        private SimulatedDaliLine(DaliLineEngine engine, TaskManageType taskManageType, DaliLineInputType lineInputType)
        {
            Manager = new DaliManager();
            LineId = engine?.Id ?? Guid.NewGuid();
            Engine = engine ?? (DaliLineEngine)Manager.AddDaliLine(LineId, lineInputType, TaskManageType.Manual);
            _controller = new ControllerSide(this);
            _lineSide = new LineSide(this);
            Simulator = new DaliLineSimulator(_lineSide, Manager, LineNo, Guid.NewGuid());
            Engine.RegisterObserver(_controller);
            InitialTaskManageType = taskManageType;
        }

        public DaliManager Manager { get; }

        public Guid LineId { get; }

        public DaliLineEngine Engine { get; }

        public DaliLineSimulator Simulator { get; }

        private TaskManageType InitialTaskManageType { get; }

        /// <summary>
        /// Starts the engine thread, connects the engine to the line and sets its task mode.
        /// </summary>
        public void Start()
        {
            Engine.StartEngineThread();
            Engine.Connect(LineNo);
            Engine.TaskManageMode = InitialTaskManageType;
        }

        /// <summary>
        /// An IEC 62386-103 input device at <paramref name="shortAddress"/> sends an event message
        /// (instance type, 10 bits of event information) on the line: it reaches the engine as the
        /// line's other frames do.
        /// </summary>
        public void InputDeviceSendsEvent(byte shortAddress, byte instanceType, ushort eventInfo)
        {
            _lineSide.OnSendDaliFrameToController(LineId, new DaliCommandFrame((byte)eventInfo, (byte)((instanceType << 2) | (eventInfo >> 8)),
                (byte)(shortAddress << 1), 24, HighResolutionCounter.Microseconds, false, CommandPriority.Priority1, BusReflectionState.Bus,
                DaliCommandFrame.GetTickCount(), LineNo, SignalDirection.ToController));
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;

                Thread.Sleep(50);
            }

            return condition();
        }

        public void Dispose()
        {
            Engine.StopEngineThread();
            Simulator.Dispose();
            Manager.Dispose();
        }

        private sealed class ControllerSide : IDaliLineEngineObserver
        {
            private readonly SimulatedDaliLine _line;

            public ControllerSide(SimulatedDaliLine line) => _line = line;

            public void OnSendDaliFrameToController(Guid lineId, IDaliCommandFrame commandFrame)
            {
                _line.Simulator.SendDaliFrameToSimulator(commandFrame);
            }
        }

        private sealed class LineSide : IDaliLineEngineObserver
        {
            private readonly SimulatedDaliLine _line;

            public LineSide(SimulatedDaliLine line) => _line = line;

            public void OnSendDaliFrameToController(Guid lineId, IDaliCommandFrame commandFrame)
            {
                var frame = new DaliCommandFrame(commandFrame.Data[0], commandFrame.Data[1], commandFrame.Data[2], commandFrame.BitCount,
                    commandFrame.TimestampInMicros, commandFrame.SendTwice, commandFrame.CommandPriority, commandFrame.ReflectionState,
                    commandFrame.TimestampInMs, LineNo, SignalDirection.ToEngine);
                _line.Engine.OnDaliCommandFrameReceived(this, new ValueEventArgs<IDaliCommandFrame>(frame));
            }
        }
    }
}
