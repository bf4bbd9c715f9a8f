/*
 * Evaluates a key-frame animation of T at a given time, and subclasses supply the blend between
 * two frames. When the key-frames property changes, OnPropertyChanged turns the frames into
 * parallel time and value arrays sorted by time, and Animate binary-searches those arrays. Outside
 * the frame range the nearest end value is held.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.OldRenderEngine.Effects.Engine.Animation;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Animation
{
	internal abstract class KeyFrameAnimationDescImpl<T> : AnimationDescImpl
	{
		/// <summary>
		/// A shared empty pair keeps keyFrames non-null, so Animate only needs a length check.
		/// </summary>
		private static readonly KeyValuePair<long[], T[]> EmptyKeyFrames = new KeyValuePair<long[], T[]>(new long[0], new T[0]);

		private readonly CollectionPropertyDescriptor<KeyValuePair<long, T>> keyFramesDescriptor;
		private KeyValuePair<long[], T[]> keyFrames = EmptyKeyFrames;

		protected KeyFrameAnimationDescImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
			: base(owner, type, id, designTimeObjectIdentificator)
		{
			// Looked up once per instance; OnPropertyChanged compares incoming properties against
			// it to spot key-frame updates.
			keyFramesDescriptor = type.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames) as CollectionPropertyDescriptor<KeyValuePair<long, T>>;
		}

		public override object Animate(long time, object previousValue)
		{
			// The field is read once, so the times and values used together come from the same
			// pair even if OnPropertyChanged replaces it.
			KeyValuePair<long[], T[]> frames = keyFrames;
			if (frames.Key.Length != 0)
			{
				int index = Array.BinarySearch(frames.Key, time);
				if (index >= 0)
				{
					return GetValue(previousValue, frames.Value[index]);
				}
				// A miss returns the complement of the index of the first later frame. With times
				// 0, 100 and 200 and a time of 150, this gives 2, so frames 1 and 2 are blended
				// with an elapsed time of 50 over a duration of 100.
				index = ~index;
				if (index == 0)
				{
					return GetValue(previousValue, frames.Value[0]);
				}
				if (index >= frames.Key.Length)
				{
					return GetValue(previousValue, frames.Value[frames.Value.Length - 1]);
				}

				T value1 = frames.Value[index - 1];
				T value2 = frames.Value[index];
				long startTime = frames.Key[index - 1];
				long endTime = frames.Key[index];
				long elapsed = time - startTime;
				long duration = endTime - startTime;
				return Interpolate(previousValue, value1, value2, elapsed, duration);
			}
			// With no frames, the boxed default of T is returned, for example 0 for numbers.
			return default(T);
		}

		protected abstract object Interpolate(object previousValue, T value1, T value2, long time1, long time2);

		protected virtual object GetValue(object previousValue, T value)
		{
			return value;
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			if (property.Description == keyFramesDescriptor)
			{
				KeyValuePair<long[], T[]> sortedFrames = EmptyKeyFrames;
				CollectionPropertyValue<KeyValuePair<long, T>> collectionPropertyValue = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, T>>>)property).Value;
				if (collectionPropertyValue != null)
				{
					System.Collections.Generic.IList<KeyValuePair<long, T>> elements = collectionPropertyValue.Elements;
					int count = elements.Count;
					if (count > 0)
					{
						// SortedList orders the frames by time and throws if two frames share a
						// time.
						System.Collections.Generic.SortedList<long, T> sortedList = new System.Collections.Generic.SortedList<long, T>(count);
						for (int i = 0; i < count; i++)
						{
							KeyValuePair<long, T> element = elements[i];
							sortedList.Add(element.Key, element.Value);
						}
						long[] times = new long[count];
						T[] values = new T[count];
						sortedList.Keys.CopyTo(times, 0);
						sortedList.Values.CopyTo(values, 0);
						sortedFrames = new KeyValuePair<long[], T[]>(times, values);
					}
				}
				keyFrames = sortedFrames;
			}
		}
	}
}
