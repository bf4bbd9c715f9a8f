/*
 * Evaluates a key-framed animation by linear interpolation over time/value pairs kept sorted by
 * time. When the key-frame collection property changes, OnPropertyChanged sorts the elements and
 * publishes them as one pair of parallel arrays (times, values). Animate reads that pair,
 * binary-searches the requested time and returns a key-frame value on an exact hit or outside the
 * frames. Otherwise it hands the two bracketing frames and the offset into their gap to the
 * subclass's Interpolate. Subclasses may override GetPropertyValueFromKeyFrame to adjust values
 * taken directly from a frame.
 */
using System.Collections.Generic;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal abstract class GenericLinearAnimationImpl<TValueType> : AnimationDescImpl
    {
        /// <summary>
        /// Shared empty pair used before any key frames arrive and when the collection is null or
        /// empty, so Animate never indexes null arrays.
        /// </summary>
        private static readonly KeyValuePair<long[], TValueType[]> _emptyKeyFrames = new KeyValuePair<long[], TValueType[]>(new long[0], new TValueType[0]);

        private readonly CollectionPropertyDescriptor<KeyValuePair<long, TValueType>> _keyFramesPropertyDescriptor;
        /// <summary>
        /// Key holds times in ascending order and Value holds the values at the same indices; the
        /// pair is only ever replaced as a whole.
        /// </summary>
        private KeyValuePair<long[], TValueType[]> _keyFrames = _emptyKeyFrames;

        protected GenericLinearAnimationImpl(RuntimeContent owner, ContentObjectType type, System.Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, designTimeObjectIdentificator)
        {
            // Compared by reference in OnPropertyChanged to recognise key-frame changes; `as`
            // leaves it null if the class reports a different element type.
            _keyFramesPropertyDescriptor = type.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames) as CollectionPropertyDescriptor<KeyValuePair<long, TValueType>>;
        }

        public override object Animate(long time, object previousValue)
        {
            // Reading the field once keeps times and values from the same snapshot even if
            // OnPropertyChanged swaps the pair mid-call.
            KeyValuePair<long[], TValueType[]> keyFrames = _keyFrames;
            if (keyFrames.Key.Length == 0)
            {
                // With no frames the result is default(TValueType), e.g. 0 for numbers, not
                // previousValue.
                return default(TValueType);
            }

            // BinarySearch returns the matching index, or the bitwise complement of the first
            // larger time's index.
            int query = System.Array.BinarySearch(keyFrames.Key, time);
            if (query >= 0)
            {
                return GetPropertyValueFromKeyFrame(previousValue, keyFrames.Value[query]);
            }

            // Example: times {0, 100}, time 40 gives -2 from BinarySearch, whose complement 1
            // means frames 0 and 1 bracket the time.
            query = ~query;
            // Index 0 means the time precedes the first frame, so the first value is held.
            if (query == 0)
            {
                return GetPropertyValueFromKeyFrame(previousValue, keyFrames.Value[0]);
            }

            // Past the last frame the last value is held.
            if (query >= keyFrames.Key.Length)
            {
                return GetPropertyValueFromKeyFrame(previousValue, keyFrames.Value[keyFrames.Value.Length - 1]);
            }

            TValueType lowValue = keyFrames.Value[query - 1];
            TValueType highValue = keyFrames.Value[query];

            long lowTime = keyFrames.Key[query - 1];
            long highTime = keyFrames.Key[query];
            // Times 0 and 100 with time 40 give position 40 and range 100; distinct sorted times
            // keep range above zero.
            long currentOffset = time - lowTime;
            long range = highTime - lowTime;

            return Interpolate(previousValue, lowValue, highValue, currentOffset, range);
        }

        /// <summary>
        /// Receives the bracketing values, the offset from the lower frame and the gap length, with
        /// 0 &lt; position &lt; range.
        /// </summary>
        protected abstract object Interpolate(object previousValue, TValueType low, TValueType high, long position, long range);

        protected virtual object GetPropertyValueFromKeyFrame(object previousValue, TValueType keyFrameValue)
        {
            return keyFrameValue;
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == _keyFramesPropertyDescriptor)
            {
                KeyValuePair<long[], TValueType[]> keyFrames = _emptyKeyFrames;

                // The cast throws InvalidCastException if the property is not of this collection
                // type.
                CollectionPropertyValue<KeyValuePair<long, TValueType>> propertyValue = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, TValueType>>>)property).Value;
                if (propertyValue != null)
                {
                    IList<KeyValuePair<long, TValueType>> elements = propertyValue.Elements;
                    int count = elements.Count;
                    if (count > 0)
                    {
                        // Sorting by time happens here; Add throws on a duplicate time, which
                        // leaves the previous _keyFrames in place.
                        System.Collections.Generic.SortedList<long, TValueType> keyValuePairs = new System.Collections.Generic.SortedList<long, TValueType>(count);
                        for (int index = 0; index < count; index++)
                        {
                            KeyValuePair<long, TValueType> current = elements[index];
                            keyValuePairs.Add(current.Key, current.Value);
                        }

                        // Both arrays are filled before the single assignment below, so readers
                        // never see a half-built pair.
                        long[] newKeyArray = new long[count];
                        TValueType[] newValueArray = new TValueType[count];
                        keyValuePairs.Keys.CopyTo(newKeyArray, 0);
                        keyValuePairs.Values.CopyTo(newValueArray, 0);

                        keyFrames = new KeyValuePair<long[], TValueType[]>(newKeyArray, newValueArray);
                    }
                }

                _keyFrames = keyFrames;
            }
        }
    }
}
