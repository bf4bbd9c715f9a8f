/*
 * Holds a trigger point's frame position, keeps it in step with its content property and notifies
 * subscribers when the point is reached. The position is first read in OnInitializing and then
 * updated in OnPropertyChanged, and CompareTo orders points by it. OnReached hands each subscribed
 * handler to the thread pool.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.Engine {
    public sealed class SequenceTriggerPointImpl : RuntimeContentObject, IComparable<SequenceTriggerPointImpl>
    {

        public SequenceTriggerPointImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, SequenceTriggerPoint.Type, id, designTimeObjectIdentificator) {
        }

        /// <summary>
        /// Gets or sets the position in frames.
        /// </summary>
        /// <value>The position.</value>
        public long Position { get; private set; }

        /// <summary>
        /// The event stores its handlers in this backing field so that OnReached can walk through
        /// them one at a time.
        /// </summary>
        private EventHandler<SequenceTriggerPointReachedEventArgs> _triggerReached;

        public event EventHandler<SequenceTriggerPointReachedEventArgs> SequenceTriggerPointReached
        {
            add { _triggerReached += value; }
            remove { _triggerReached -= value; }
        }

        public int CompareTo(SequenceTriggerPointImpl other) {
            // Any instance sorts after null; all other comparisons use Position alone.
            if(other == null) return 1;
            return Position.CompareTo(other.Position);
        }
        
        protected override void OnInitializing(DesignTimeContentObject spec) {
            base.OnInitializing(spec);
            // The initial position comes from the design-time spec; changes made later arrive
            // through OnPropertyChanged.
            Position = spec.GetPropertyValue(SequenceTriggerPoint.PropertyPosition);
        }

        protected override void OnPropertyChanged(RuntimeProperty property) {
            base.OnPropertyChanged(property);
            // Changes to any other property leave Position unchanged.
            if(property.Description == SequenceTriggerPoint.PropertyPosition) {
                Position = ((RuntimeProperty<long>)property).Value;
            }
        }

        /// <summary>
        /// Each handler runs on its own thread-pool work item, so this method returns before any
        /// handler runs, and the handlers may run in any order or at the same time.
        /// </summary>
        internal void OnReached(SequenceTriggerPointReachedEventArgs e) {
            if (_triggerReached != null)
            {
                foreach (var d in _triggerReached.GetInvocationList())
                {
                    // The cast handler is held per iteration, so each queued work item calls its
                    // own delegate.
                    var d1 = (EventHandler<SequenceTriggerPointReachedEventArgs>)d;
                    // Delegate.BeginInvoke is not supported on .NET; the thread pool runs the handler.
                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            d1(this, e);
                        }
                        catch (Exception)
                        {
                            // A handler's exception stays with that handler and does not end the process.
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Tells handlers which sequence owns the reached point and the hit count passed in by the
    /// caller.
    /// </summary>
    public class SequenceTriggerPointReachedEventArgs : EventArgs
    {
        private readonly SequenceImpl _sequence;
        private readonly int _hitCount;

        public SequenceTriggerPointReachedEventArgs(SequenceImpl owningSequence, int hitCount) {
            _sequence = owningSequence;
            _hitCount = hitCount;
        }

        public SequenceImpl OwningSequence {
            get { return _sequence; }
        }

        public int HitCount {
            get { return _hitCount; }
        }            
    }

}
