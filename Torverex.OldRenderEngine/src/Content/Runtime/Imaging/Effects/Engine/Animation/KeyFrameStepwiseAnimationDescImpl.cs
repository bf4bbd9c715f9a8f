/*
 * Evaluates a stepwise key-frame animation, in which the value jumps at each frame time and holds
 * until the next frame, with no blending. The frame list is sorted by time when initialized from
 * the design-time specification and again on each key-frames property change. Animate then scans
 * the list from the start.
 */
using System;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.OldRenderEngine.Effects.Engine.Animation;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Animation
{
	internal sealed class KeyFrameStepwiseAnimationDescImpl<T> : AnimationDescImpl
	{
		private readonly CollectionPropertyDescriptor<System.Collections.Generic.KeyValuePair<long, T>> keyFramesDescriptor;
		private System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<long, T>> keyFrames;

		public KeyFrameStepwiseAnimationDescImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
			: base(owner, type, id, designTimeObjectIdentificator)
		{
			keyFramesDescriptor = type.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames) as CollectionPropertyDescriptor<System.Collections.Generic.KeyValuePair<long, T>>;
		}

		/// <summary>
		/// Returns the value of the last frame whose time is at or before the given time. Before
		/// the first frame, the first value is used. The frames are sorted by time when they are
		/// read.
		/// </summary>
		public override object Animate(long time, object previousValue)
		{
			// With no frames, or a null collection, the incoming value passes through unchanged.
			if (keyFrames == null || keyFrames.Count == 0)
			{
				return previousValue;
			}

			// The scan stops at the first frame later than time. OrderBy is stable, so when frames
			// share a time, the last of them in the given order wins.
			T value = keyFrames[0].Value;
			for (int i = 0; i < keyFrames.Count; i++)
			{
				System.Collections.Generic.KeyValuePair<long, T> keyValuePair = keyFrames[i];
				if (keyValuePair.Key > time)
				{
					break;
				}
				value = keyValuePair.Value;
			}
			return value;
		}

		protected override void OnInitialized(DesignTimeContentObject specification)
		{
			base.OnInitialized(specification);
			// The null-conditional leaves keyFrames null when the specification holds no
			// collection, and Animate treats that as empty.
			keyFrames = specification.GetPropertyValue<CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, T>>, CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, T>>>(keyFramesDescriptor)?.Elements.OrderBy(keyValuePair => keyValuePair.Key).ToList();
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			if (property.Description == keyFramesDescriptor)
			{
				keyFrames = ((RuntimeProperty<CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, T>>>)property).Value?.Elements.OrderBy(keyValuePair => keyValuePair.Key).ToList();
			}
		}
	}
}
