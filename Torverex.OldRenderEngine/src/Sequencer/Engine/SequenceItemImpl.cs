/*
 * Base for timed items in a sequence. Timing (start, length, offset), the enabled flag and
 * property animations are loaded from the design-time specification and updated on property
 * changes, and UpdateStage drives one step at a given position. A disabled item does nothing. An
 * enabled one first advances its animations, then derives its effective opacity from the optional
 * fade-in and fade-out settings, and finally hands the stage to the subclass. The generic subclass
 * adds a value buffer manager and an abstract Blend for combining foreground and background
 * buffers.
 */
using Torverex.Base.Devices;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.Animation;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    internal abstract class SequenceItemImpl : RuntimeContentObject
    {
        /// <summary>
        /// Processor count, read once when the type is initialized, shared by all items and
        /// available to derived classes.
        /// </summary>
        protected static readonly int _cpuCount = Environment.ProcessorCount;
        private bool _isEnabled;
        /// <summary>
        /// Starts as the shared empty array, so iteration needs no null check before any animation
        /// property arrives.
        /// </summary>
        private PropertyAnimationImpl[] _animations = PropertyAnimationImpl.EmptyAnimations;

        protected abstract void OnUpdateStage(Sequencer sequencer, IStageState state, long position, float opacity);

        protected SequenceItemImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator) :
            base(owner, type, id, designTimeObjectIdentificator)
        {

        }

        public long Start { get; private set; }
        public long Length { get; private set; }
        public long Offset { get; private set; }

        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);
            Start = spec.GetPropertyValue(SequenceItem.PropertyStart);
            Length = spec.GetPropertyValue(SequenceItem.PropertyLength);
            Offset = spec.GetPropertyValue(SequenceItem.PropertyOffset);
            _isEnabled = spec.GetPropertyValue(SequenceItem.PropertyIsEnabled);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == SequenceItem.PropertyStart)
            {
                Start = ((RuntimeProperty<long>)property).Value;
            }
            else if (property.Description == SequenceItem.PropertyLength)
            {
                Length = ((RuntimeProperty<long>)property).Value;
            }
            else if (property.Description == SequenceItem.PropertyOffset)
            {
                Offset = ((RuntimeProperty<long>)property).Value;
            }
            else if (property.Description == SequenceItem.PropertyIsEnabled)
            {
                _isEnabled = ((RuntimeProperty<bool>)property).Value;
            }
            else if (property.Description == Torverex.Content.Model.Animation.PropertyAnimator.PropertyAnimations)
            {
                _animations = ExtractAnimations(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
            }
        }

        internal void UpdateStage(Sequencer sequencer, IStageState state, long position, float opacity)
        {
            if (_isEnabled)
            {
                // Animations are advanced to the position before the subclass runs, so
                // OnUpdateStage sees the animated property values.
                AnimateProperties(position);
                var actualOpacity = UpdateOpacity(position, opacity);

                OnUpdateStage(sequencer, state, position, actualOpacity);
            }
        }

        private float UpdateOpacity(long position, float opacity)
        {
            var fadeIn = (FadeConfigurationImpl)GetPropertyValue(SequenceItem.PropertyFadeInConfiguration);
            // Fade-in applies while the position is below the fade-in length and takes precedence
            // over fade-out when both ranges overlap; it ramps from 0 up to the incoming opacity.
            if (fadeIn != null && fadeIn.IsEnabled && fadeIn.Length > position)
            {
                return fadeIn.Interpolate(position, 0.0f, opacity);
            }

            var fadeOut = (FadeConfigurationImpl)GetPropertyValue(SequenceItem.PropertyFadeOutConfiguration);
            if (fadeOut != null && fadeOut.IsEnabled)
            {
                // Fade-out covers the last fadeOut.Length units of the item. E.g. Length 1000 and
                // a fade-out length of 200 give 800, so position 900 interpolates at 100 of 200,
                // which is half the opacity when linear.
                var fadeOutPosition = Length - fadeOut.Length;
                if (fadeOutPosition < position)
                {
                    // We are in the fadeout area
                    return fadeOut.Interpolate(position - fadeOutPosition, opacity, 0.0f);
                }
            }

            // Outside both fades, or when neither fade is set and enabled, the incoming opacity
            // passes through unchanged.
            return opacity;
        }

        private void AnimateProperties(long position)
        {
            foreach (var animation in _animations)
            {
                animation.Update(position);
            }
        }

        /// <summary>
        /// Null or empty input yields the shared empty array. Otherwise entries that are not
        /// property animations are dropped, so the result may be shorter than the input, or even
        /// empty.
        /// </summary>
        private static PropertyAnimationImpl[] ExtractAnimations(IList<RuntimeContentObject> items)
        {
            if (items != null)
            {
                var animationCount = items.Count;
                if (animationCount > 0)
                {
                    var animations = new List<PropertyAnimationImpl>(animationCount);

                    for (var i = 0; i < animationCount; i++)
                    {
                        var animation = items[i] as PropertyAnimationImpl;
                        if (animation != null)
                        {
                            animations.Add(animation);
                        }
                    }

                    return animations.ToArray();
                }
            }

            return PropertyAnimationImpl.EmptyAnimations;
        }
    }

    internal abstract class SequenceItemImpl<TValueType> : SequenceItemImpl
    {
        /// <summary>
        /// The buffer manager given to the constructor, kept for the item's whole life.
        /// </summary>
        internal IValueBufferManager<TValueType> BufferManager { get; }

        protected SequenceItemImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator) :
            base(owner, type, id, designTimeObjectIdentificator)
        {
            BufferManager = bufferManager;
        }

        /// <summary>
        /// Blends the foreground buffer with background buffer using the given opacity.
        /// </summary>
        /// <param name="foreground">The foreground buffer.</param>
        /// <param name="background">The background buffer.</param>
        /// <param name="opacity">The opacity to use.</param>
        public abstract void Blend(IValueBuffer<TValueType> foreground, IValueBuffer<TValueType> background, float opacity);
    }
}
