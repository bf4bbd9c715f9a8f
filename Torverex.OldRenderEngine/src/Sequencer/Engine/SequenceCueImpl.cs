/*
 * Holds one cue's timing and fade settings, copied from its design-time spec during initialization
 * and read-only from outside. Times are stored as longs and exposed through ICue as TimeSpan
 * values by multiplying by 10 ticks, and the three mode values are converted to ICue's behavior
 * types on each read. Among the properties, only a change to the length property is tracked after
 * initialization; it updates Length and raises LengthChanged.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts;
using Torverex.Contracts.Content;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    public sealed class SequenceCueImpl : RuntimeContentObject, ICue
    {
        private long length;
        private long fadeInTime;
        private long fadeOutTime;
        private bool useSequenceFadeTime;
        private bool isNotSkippedOnNext;
        /// <summary>
        /// Raised with null event args after Length takes a new value from a property change.
        /// </summary>
        internal event EventHandler LengthChanged;

        private CueMode playMode;
        private SkipFadeMode skipMode;
        private RegularFadeMode fadeMode;

        public SequenceCueImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, SequenceCue.Type, id, designTimeObjectIdentificator)
        {
        }

        public string Identifier => this.GetProperty(BaseContentClass.PropertyIdentifier)?.Value;

        public string DisplayName =>
            this.GetProperty(BaseContentClass.PropertyDisplayName)?.Value;

        /// <summary>
        /// A TimeSpan tick is 100 ns, so multiplying by 10 treats the stored value as microseconds:
        /// a Length of 2,000,000 gives 20,000,000 ticks, which is 2 seconds.
        /// </summary>
        TimeSpan ICue.Length
        {
            get { return new TimeSpan(this.Length * 10L); }
        }

        public long Length
        {
            get { return this.length; }
            private set { this.length = value; }
        }

        TimeSpan ICue.FadeInTime
        {
            get { return new TimeSpan(this.FadeInTime * 10L); }
        }

        public long FadeInTime
        {
            get { return this.fadeInTime; }
            private set { this.fadeInTime = value; }
        }

        TimeSpan ICue.FadeOutTime
        {
            get { return new TimeSpan(this.FadeOutTime * 10L); }
        }

        public long FadeOutTime
        {
            get { return this.fadeOutTime; }
            private set { this.fadeOutTime = value; }
        }

        public bool UseSequenceFadeTime
        {
            get { return this.useSequenceFadeTime; }
            private set { this.useSequenceFadeTime = value; }
        }

        /// <summary>
        /// Gets a value indicating whether if current SequenceCue 
        /// is skipped by the render engine on a call to NextCue.
        /// </summary>
        public bool IsSkippedOnNext
        {
            // Always the opposite of IsNotSkippedOnNext, so only that one value is stored.
            get { return !this.IsNotSkippedOnNext; }
        }

        /// <summary>
        /// Gets a value indicating whether if current SequenceCue 
        /// is NOT skipped by the render engine on a call to NextCue.
        /// </summary>
        public bool IsNotSkippedOnNext
        {
            get { return this.isNotSkippedOnNext; }
            private set { this.isNotSkippedOnNext = value; }
        }

        public CueMode PlayMode
        {
            get { return this.playMode; }
            private set { this.playMode = value; }
        }
        public SkipFadeMode SkipMode
        {
            get { return this.skipMode; }
            private set { this.skipMode = value; }
        }
        public RegularFadeMode FadeMode
        {
            get { return this.fadeMode; }
            private set { this.fadeMode = value; }
        }

        /// <summary>
        /// Computed on every read from PlayMode, SkipMode and FadeMode, so these views follow
        /// whatever those hold.
        /// </summary>
        CueEndBehavior ICue.CueEndBehavior => this.PlayMode.ToCueEndBehavior();

        CueSkipBehavior ICue.CueSkipBehavior => this.SkipMode.ToCueSkipBehavior();

        FadeBehavior ICue.FadeBehavior => this.FadeMode.ToFadeBehavior();

        
        /// <summary>
        /// Base initialization runs first, then each setting is read from the spec; these values
        /// stay fixed unless the length property later changes.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            this.Length = spec.GetPropertyValue(SequenceCue.PropertyLength);
            this.FadeInTime = spec.GetPropertyValue(SequenceCue.PropertyFadeInTime);
            this.FadeOutTime = spec.GetPropertyValue(SequenceCue.PropertyFadeOutTime);
            this.PlayMode = spec.GetPropertyValue(SequenceCue.PropertyPlaymode);
            this.SkipMode = spec.GetPropertyValue(SequenceCue.PropertySkipFadeOutMode);
            this.FadeMode = spec.GetPropertyValue(SequenceCue.PropertyRegularFadeOutMode);
            this.UseSequenceFadeTime = spec.GetPropertyValue(SequenceCue.PropertyUseSequenceFadeTimes);
            // IsNotSkippedOnNext is taken from PropertyIsSkipStopPosition, and IsSkippedOnNext is
            // its negation.
            this.IsNotSkippedOnNext = spec.GetPropertyValue(SequenceCue.PropertyIsSkipStopPosition);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Other property changes only reach the base handler. For length, the field is updated
            // before LengthChanged fires, so handlers already see the new Length.
            if (property.Description == SequenceCue.PropertyLength)
            {
                this.Length = (long)property.Value;

                var lengthChanged = this.LengthChanged;
                lengthChanged?.Invoke(this, null);
            }
        }
    }
}
