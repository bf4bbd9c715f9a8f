/*
 * Event data for a line engine's state changes, such as connecting, scanning, addressing and
 * initializing. Each event carries the engine that raised it and an optional progress value.
 * DaliLineProgress holds a position with its minimum and maximum bounds. IsEqual lets a caller
 * tell whether two progress reports are the same.
 */
using System;
using Torverex.Dali.Engine;

namespace Torverex.Dali
{
    public class DaliLineEngineEventArgs : EventArgs
    {
        public enum DaliLineEngineEventType
        {
            Ready,
            Connected,
            Disconnected,
            Scanning,
            ScanningBallasts,
            ScanningInputs,
            Addressing,
            AddressingBallasts,
            AddressingInputs,
            Initializing
        }

        /// <summary>
        /// Immutable after construction. Nothing checks that Progress lies between Minimum and
        /// Maximum, or that Minimum is not above Maximum.
        /// </summary>
        public class DaliLineProgress
        {
            public readonly double Minimum;
            public readonly double Maximum;
            public readonly double Progress;

            public DaliLineProgress(double progress, double minimum, double maximum)
            {
                Progress = progress;
                Minimum = minimum;
                Maximum = maximum;
            }

            /// <summary>
            /// The argument must not be null, because its fields are read directly. The three
            /// values are compared exactly, with no tolerance. double.Equals treats NaN as equal to
            /// NaN, unlike the == operator.
            /// </summary>
            public bool IsEqual(DaliLineProgress lineProgress)
            {
                return lineProgress.Progress.Equals(Progress) &&
                       lineProgress.Minimum.Equals(Minimum) &&
                       lineProgress.Maximum.Equals(Maximum);
            }
        }


        /// <summary>
        /// Neither lineEngine nor progress is checked, so Progress may be null for events that
        /// report no progress.
        /// </summary>
        public DaliLineEngineEventArgs(DaliLineEngineEventType eventType, IDaliLineEngine lineEngine, DaliLineProgress progress)
        {
            EventType = eventType;
            LineEngine = lineEngine;
            Progress = progress;
        }

        private IDaliLineEngine _lineEngine;

        public IDaliLineEngine LineEngine
        {
            get { return _lineEngine; }
            set { _lineEngine = value; }
        }

        private DaliLineEngineEventType _eventType;

        public DaliLineEngineEventType EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }
        
        private DaliLineProgress _progress;

        public DaliLineProgress Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }
    }
}
