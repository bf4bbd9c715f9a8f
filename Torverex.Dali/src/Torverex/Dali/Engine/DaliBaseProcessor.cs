/*
 * Serves as the base for DALI processors that are state machines and push command sequences
 * through the line engine's command processor. AddCommandSequence stores the sequence id in
 * WaitForSequenceIdIsSent before queueing the sequence. The command processor has this object
 * registered as an observer from the constructor until Dispose, and reports evaluated sequences
 * back through OnCommandSequenceEvaluated, which clears the id on a match.
 * MainDaliProcessingCondition, installed as the main state condition, stops state actions from
 * running while that id is non-zero and its deadline has not timed out. The nested conditions let
 * a single state wait for a chosen sequence evaluation or for a matching command seen by the bus
 * command interpreter.
 */
using System;
using System.Collections.Generic;
using Torverex.Dali.FiniteStateMachine;

namespace Torverex.Dali.Engine
{
    //this baseclass is for an own device property processor
    internal abstract class DaliBaseProcessor : StatesManager, IDaliCommandProcessor
    {
        #region IDaliCommandSequenceObserver implementation

        /// <summary>
        /// Only the most recently added sequence is tracked, so the evaluation of an earlier
        /// sequence leaves the wait in place; resetting to 0 is what lets
        /// MainDaliProcessingCondition stop blocking.
        /// </summary>
        public void OnCommandSequenceEvaluated(DaliCommandSequence sequence)
        {
            if (sequence.SequenceId == this.WaitForSequenceIdIsSent)
            {
                this.WaitForSequenceIdIsSent = 0;
            }
        }
        #endregion


        #region methods
        public abstract void Start(ProcessorStartParams startParams);


        /// <summary>
        /// The base constructor runs first and calls BuildTransitionsTable, so a subclass builds
        /// its transitions table before LineEngine, CommandProcessor and MainStateCondition are
        /// assigned here and must not rely on them.
        /// </summary>
        protected DaliBaseProcessor(String name, DaliLineEngine lineEngine) : base(name)
        {
            if (lineEngine == null)
            {
                throw new ArgumentNullException("lineEngine");
            }
            // An engine without a command processor is rejected because the observer registration
            // and every later AddCommandSequence go through it.
            if (lineEngine.CommandProcessor == null)
            {
                throw new NullReferenceException("commandProcessor");
            }
            this.LineEngine = lineEngine;
            this.CommandProcessor = lineEngine.CommandProcessor;
            // Registration makes OnCommandSequenceEvaluated receive evaluation reports; Dispose
            // undoes it.
            this.CommandProcessor.RegisterObserver(this);
            // Replaces the null main condition passed to the base, so from here on each state
            // execution step first asks MainDaliProcessingCondition whether to wait.
            this.MainStateCondition = new MainDaliProcessingCondition(this);

            // 0 means no sequence is pending.
            this.WaitForSequenceIdIsSent = 0;
            this.DoExitStateMachine = false;
        }
        /// <summary>
        /// A null sequence is ignored and leaves any pending id untouched. The id is recorded
        /// before queueing; set afterwards, an evaluation reported during the queueing call would
        /// be compared against the old id.
        /// </summary>
        internal void AddCommandSequence(DaliCommandSequence commandSequence)
        {
            if (commandSequence == null)
            {
                return;
            }
            this.WaitForSequenceIdIsSent = commandSequence.SequenceId;
            this.CommandProcessor.AddProcessorCommandSequence(commandSequence);
        }

        /// <summary>
        /// Unregisters before the base disposal so the command processor stops calling back into
        /// this processor.
        /// </summary>
        public override void Dispose()
        {
            this.CommandProcessor.UnregisterObserver(this);

            base.Dispose();
        }

        #endregion

        #region member variables

        /// <summary>
        /// Marked volatile so a write on one thread is seen by reads on other threads without a
        /// cached value.
        /// </summary>
        public volatile bool DoExitStateMachine;
        #endregion

        #region properties

        public DaliCommandProcessor CommandProcessor { get; }
        public DaliLineEngine LineEngine { get; }
        /// <summary>
        /// Holds the id of the last queued sequence still awaiting evaluation; 0 means none, so a
        /// sequence whose id is 0 is never waited for.
        /// </summary>
        public uint WaitForSequenceIdIsSent { get; internal set; }

        #endregion

        #region processor definition classes
        internal class ProcessorStartParams : Dictionary<String, object>
        {
            /// <summary>
            /// Copies every entry of the given dictionary; null gives an empty set, and later
            /// changes to the source are not reflected.
            /// </summary>
            public ProcessorStartParams(Dictionary<String, object> startParamsDictionary)
            {
                if (startParamsDictionary != null)
                {
                    foreach (var keyValuePair in startParamsDictionary)
                    {
                        this.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            public ProcessorStartParams() : base()
            {
            }
        }

        /// <summary>
        /// Lets one state wait until a chosen sequence is evaluated by clearing its blocking
        /// deadline once that sequence is reported.
        /// </summary>
        protected class WaitForSequenceEvaluatedStateCondition : StateCondition, IDaliCommandSequenceObserver
        {


            #region IDaliCommandSequenceObserver implementation
            /// <summary>
            /// A non-null sequence must match Sequence to release the wait, while a null sequence
            /// acts as a wildcard and releases it at once.
            /// </summary>
            public void OnCommandSequenceEvaluated(DaliCommandSequence sequence)
            {
                if (sequence != null)
                {
                    if (sequence != this.Sequence)
                    {
                        return;
                    }
                }
                this.BlockingUntilMicros = 0;
            }

            /// <summary>
            /// Sequence is cleared on exit, so it has to be assigned again each time the state is
            /// entered.
            /// </summary>
            public override void OnFinalizeAfterExitState()
            {
                base.OnFinalizeAfterExitState();
                this.Sequence = null;
            }
            #endregion


            #region construnctor
            public WaitForSequenceEvaluatedStateCondition(State assignedState, DaliBaseProcessor processor, long initialBlockingTimeInMs) : base(assignedState, initialBlockingTimeInMs)
            {
                if (processor == null)
                {
                    throw new ArgumentNullException("processor");
                }
                this.Processor = processor;
            }
            #endregion


            #region properties

            public DaliBaseProcessor Processor { get; }
            public DaliCommandSequence Sequence { get; set; }

            #endregion
        }

        /// <summary>
        /// Holds a state until the bus command interpreter reports a command that matches the
        /// configured command set type, command code and sent-twice flag, all three at once.
        /// </summary>
        internal class WaitForLastSequenceIsSentStateCondition : StateCondition, IDaliBusCommandInterpreterObserver
        {
            #region IDaliBusCommandInterpreterObserver implementation
            /// <summary>
            /// Any mismatch leaves the deadline unchanged; for example, the right command sent once
            /// does not release a wait whose IsSentTwice is true.
            /// </summary>
            public void OnNewDaliCommandInterpretion(DaliCommandInterpretation interpretation, DaliRealDevices devices)
            {
                if (interpretation.CommandSetType != this.CommandSetType)
                {
                    return;
                }
                if (interpretation.Command != this.Command)
                {
                    return;
                }
                if (interpretation.IsSentTwice != this.IsSentTwice)
                {
                    return;
                }
                this.BlockingUntilMicros = 0;
            }

            public override void OnInitializeBeforeEnterState()
            {
                base.OnInitializeBeforeEnterState();

                // The interpreter is observed only while the state is active, being registered
                // just before entry and removed after exit, so interpretations from other times
                // cannot release the wait.
                this.Processor.LineEngine.BusCommandInterpreter.RegisterObserver(this);
            }

            public override void OnFinalizeAfterExitState()
            {
                this.Processor.LineEngine.BusCommandInterpreter.UnregisterObserver(this);

                base.OnFinalizeAfterExitState();
            }
            #endregion

            #region construnctor
            public WaitForLastSequenceIsSentStateCondition(State assignedState, DaliBaseProcessor processor, long initialBlockingTimeInMs, DaliCommandInterpretation.DaliCommandSetType commandSetType, uint command, bool isSentTwice) : base(assignedState, initialBlockingTimeInMs)
            {
                if (processor == null)
                {
                    throw new ArgumentNullException("processor");
                }
                this.Processor = processor;
                this.CommandSetType = commandSetType;
                this.Command = command;
                this.IsSentTwice = isSentTwice;
            }

            #endregion

            #region properties

            public DaliBaseProcessor Processor { get; set; }

            public DaliCommandInterpretation.DaliCommandSetType CommandSetType { get; set; }
            public uint Command { get; set; }
            public bool IsSentTwice { get; set; }
            #endregion
        }

        internal class MainDaliProcessingCondition : StatesManagerCondition
        {
            #region construnctor
            public MainDaliProcessingCondition(DaliBaseProcessor processor) : base("MainDaliProcessingCondition", processor, 1000000000)
            {
                if (processor == null)
                {
                    throw new ArgumentNullException("processor");
                }
                this.Processor = processor;
            }

            #endregion

            #region IsBlocking
            /// <summary>
            /// Blocks only while all three hold: a non-zero deadline, no timeout, and a pending
            /// sequence id. Example: after AddCommandSequence queues id 7, this returns true until
            /// OnCommandSequenceEvaluated sees id 7 and resets the id to 0, or until IsTimeout
            /// reports true.
            /// </summary>
            public override bool IsBlocking()
            {
                if (this.BlockingUntilMicros == 0)
                {
                    return false;
                }
                if (this.IsTimeout())
                {
                    return false;
                }
                if (this.Processor.WaitForSequenceIdIsSent != 0)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region properties

            public DaliBaseProcessor Processor { get; }
            #endregion
        }
        #endregion
    }
}
