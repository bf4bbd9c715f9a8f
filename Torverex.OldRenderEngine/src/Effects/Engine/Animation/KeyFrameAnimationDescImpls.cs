/*
 * Turns key-frame lists into values over time. The stepped class keeps a sorted list and holds the
 * value of the last key reached. The linear base class keeps times and values in two parallel
 * sorted arrays, finds the surrounding pair by binary search, holds the end values outside the key
 * range and asks a subclass Blend to interpolate. The angle, double and float subclasses supply
 * only that Blend and their content type. Both families rebuild their keys when the keyframes
 * property changes, and Animate only reads the cached copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

#pragma warning disable SA1402 // File may only contain a single type
namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    /// <summary>
    /// Stepped animation: holds the value of the latest key frame whose time is at or before the
    /// current time. The keys are sorted by time when they are read.
    /// </summary>
    internal sealed class StepKeyFrameAnimationDescImpl<TValue> : AnimationDescImpl
    {
        /// <summary>
        /// Looked up once per instance; the as cast leaves it null when the class's keyframes
        /// descriptor has a different element type.
        /// </summary>
        private readonly CollectionPropertyDescriptor<KeyValuePair<long, TValue>> _keysProperty;
        /// <summary>
        /// Sorted copy of the keys. It is null until OnInitialized or a keyframes change supplies
        /// them, and also when the property value is null.
        /// </summary>
        private IList<KeyValuePair<long, TValue>> _keys;

        public StepKeyFrameAnimationDescImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, designTimeObjectIdentificator)
        {
            _keysProperty = type.ContentClass.GetPropertyDescriptionByIdentifier(
                                KeyFrameAnimationDescription.PropertyNameKeyFrames)
                               as CollectionPropertyDescriptor<KeyValuePair<long, TValue>>;
        }

        public override object Animate(long time, object previousValue)
        {
            // With no keys the incoming value passes through unchanged, unlike the linear variant,
            // which returns default.
            if (_keys == null || _keys.Count == 0)
            {
                return previousValue;
            }

            // Starting from the first key means times before the first key also yield its value.
            // Example: keys 0→A, 100→B and 200→C give A at -10, B at 150 and C at 500.
            var result = _keys[0].Value;
            for (var index = 0; index < _keys.Count; index++)
            {
                var kv = _keys[index];
                // The keys are in ascending time order, so the scan stops at the first later
                // time.
                if (kv.Key > time)
                {
                    break;
                }

                // Keys with equal times are all passed, so the last of them wins. Because OrderBy
                // is a stable sort, that is the last one in the original collection.
                result = kv.Value;
            }

            return result;
        }

        protected override void OnInitialized(DesignTimeContentObject specification)
        {
            base.OnInitialized(specification);

            // Reads the initial keys from the design-time specification and sorts them. A missing
            // collection leaves _keys null, which Animate treats as empty.
            _keys = specification.GetPropertyValue<
                        CollectionPropertyValue<KeyValuePair<long, TValue>>,
                        CollectionPropertyValue<KeyValuePair<long, TValue>>>(_keysProperty)?.Elements.OrderBy(kv => kv.Key).ToList();
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == _keysProperty)
            {
                // Uses the same sort as OnInitialized, so the early break in Animate stays valid
                // after edits. The cast requires the changed property to carry the collection type
                // of _keysProperty.
                _keys = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, TValue>>>)property).Value
                           ?.Elements.OrderBy(kv => kv.Key).ToList();
            }
        }
    }

    internal abstract class LinearKeyFrameAnimationDescImpl<TValue> : AnimationDescImpl
    {
        /// <summary>
        /// Shared empty pair used whenever there are no keys, so _keys always holds two arrays and
        /// Animate needs only a length check.
        /// </summary>
        private static readonly KeyValuePair<long[], TValue[]> EmptyKeys =
            new KeyValuePair<long[], TValue[]>(new long[0], new TValue[0]);

        private readonly CollectionPropertyDescriptor<KeyValuePair<long, TValue>> _keysProperty;
        private KeyValuePair<long[], TValue[]> _keys = EmptyKeys;

        protected LinearKeyFrameAnimationDescImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, designTimeObjectIdentificator)
        {
            _keysProperty = type.ContentClass.GetPropertyDescriptionByIdentifier(
                                KeyFrameAnimationDescription.PropertyNameKeyFrames)
                               as CollectionPropertyDescriptor<KeyValuePair<long, TValue>>;
        }

        public override object Animate(long time, object previousValue)
        {
            var keys = _keys;
            if (keys.Key.Length == 0)
            {
                // No keys yields default(TValue), which is 0 for the double and float subclasses,
                // rather than previousValue.
                return default(TValue);
            }

            // Array.BinarySearch returns the index of an exact time, or the bitwise complement of
            // the index of the first later time.
            var index = Array.BinarySearch(keys.Key, time);
            if (index >= 0)
            {
                return AdaptResult(previousValue, keys.Value[index]);
            }

            // Example: with times [0, 100, 200], time 150 gives ~2 from the search. So index is 2,
            // and the span runs from key 1 to key 2.
            index = ~index;
            if (index == 0)
            {
                return AdaptResult(previousValue, keys.Value[0]);
            }

            if (index >= keys.Key.Length)
            {
                return AdaptResult(previousValue, keys.Value[keys.Value.Length - 1]);
            }

            var previousKey = keys.Value[index - 1];
            var nextKey = keys.Value[index];
            var previousTime = keys.Key[index - 1];
            var nextTime = keys.Key[index];
            // Continuing the example with values [10, 20, 40], the elapsed time is 50 and the gap
            // is 100, so a linear Blend returns 30. This path does not call AdaptResult.
            var timeSincePreviousKeyframe = time - previousTime;
            var timeBetweenKeyframes = nextTime - previousTime;

            return Blend(previousValue, previousKey, nextKey, timeSincePreviousKeyframe, timeBetweenKeyframes);
        }

        /// <summary>
        /// Receives previousValue, the two surrounding key values, the time since the earlier key
        /// and the gap between the keys. The gap is positive because the stored times are strictly
        /// increasing.
        /// </summary>
        protected abstract object Blend(
            object originalValueForAdaptingTheBlendedValue,
            TValue previousKey,
            TValue nextKey,
            long timeSincePreviousKeyframe,
            long timeBetweenKeyframes);

        protected virtual object AdaptResult(object originalValue, TValue blendedValue)
        {
            return blendedValue;
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == _keysProperty)
            {
                var keys = EmptyKeys;
                var value = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, TValue>>>)property).Value;
                if (value != null)
                {
                    var elements = value.Elements;
                    var length = elements.Count;
                    if (length > 0)
                    {
                        // SortedList orders the keys by time. Its Add throws ArgumentException on
                        // a repeated time, so the arrays never hold two equal times.
                        var sorted = new SortedList<long, TValue>(length);
                        for (var i = 0; i < length; i++)
                        {
                            var kv = elements[i];
                            sorted.Add(kv.Key, kv.Value);
                        }

                        var runtimeTimes = new long[length];
                        var runtimeValues = new TValue[length];
                        sorted.Keys.CopyTo(runtimeTimes, 0);
                        sorted.Values.CopyTo(runtimeValues, 0);

                        keys = new KeyValuePair<long[], TValue[]>(runtimeTimes, runtimeValues);
                    }
                }

                _keys = keys;
            }
        }
    }

    internal sealed class AngleLinearAnimationDescImpl : LinearKeyFrameAnimationDescImpl<double>
    {
        public static readonly ContentObjectType Type =
            KeyFrameAnimationTypes.AngleLinearAnimation;

        public AngleLinearAnimationDescImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, Type, id, designTimeObjectIdentificator)
        {
        }

        protected override object Blend(object previousValue, double previousKey, double nextKey, long time, long length)
        {
            // Example: keys 0 and 90 with 30 of 60 ticks elapsed give normalizedTime 0.5 and a
            // result of 45.
            var normalizedTime = (double)time / length;
            return previousKey * (1 - normalizedTime) + nextKey * normalizedTime;
        }
    }

    internal sealed class DoubleLinearAnimationDescImpl : LinearKeyFrameAnimationDescImpl<double>
    {
        public static readonly ContentObjectType Type =
            KeyFrameAnimationTypes.DoubleLinearAnimation;

        public DoubleLinearAnimationDescImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, Type, id, designTimeObjectIdentificator)
        {
        }

        protected override object Blend(
            object previousValue,
            double previousKey,
            double nextKey,
            long time,
            long length)
        {
            var normalizedTime = (double)time / length;
            return previousKey * (1 - normalizedTime) + nextKey * normalizedTime;
        }
    }

    internal sealed class FloatLinearAnimationDescImpl : LinearKeyFrameAnimationDescImpl<float>
    {
        public static readonly ContentObjectType Type =
            KeyFrameAnimationTypes.FloatLinearAnimation;

        public FloatLinearAnimationDescImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, Type, id, designTimeObjectIdentificator)
        {
        }

        protected override object Blend(object previousValue, float previousKey, float nextKey, long time, long length)
        {
            // Computed in float, so the time and the length are converted before dividing.
            // Example: keys 1 and 3 at 1 of 2 give 2.
            var normalizedTime = (float)time / length;
            return previousKey * (1 - normalizedTime) + nextKey * normalizedTime;
        }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
