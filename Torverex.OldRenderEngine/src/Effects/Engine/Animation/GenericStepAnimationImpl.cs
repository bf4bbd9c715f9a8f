using System.Collections.Generic;
using System.Linq;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal class GenericStepAnimationImpl<TStepValueType> : AnimationDescImpl
    {
        private readonly CollectionPropertyDescriptor<KeyValuePair<long, TStepValueType>> _keyFramesPropertyDescriptor;
        private IList<KeyValuePair<long, TStepValueType>> _keyFrames;

        public GenericStepAnimationImpl(RuntimeContent owner, ContentObjectType type, System.Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, designTimeObjectIdentificator)
        {
            _keyFramesPropertyDescriptor = type.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames) as CollectionPropertyDescriptor<KeyValuePair<long, TStepValueType>>;
        }

        public override object Animate(long time, object previousValue)
        {
            if (_keyFrames == null || _keyFrames.Count == 0)
            {
                return previousValue;
            }

            // Before the first key frame, the first value is held. After that, the latest frame
            // whose time is less than or equal to the given time wins; the frames are sorted by
            // time when they are read, so the scan can stop at the first later frame.
            TStepValueType result = _keyFrames[0].Value;

            for (int index = 0; index < _keyFrames.Count; index++)
            {
                KeyValuePair<long, TStepValueType> keyFrame = _keyFrames[index];
                if (keyFrame.Key > time)
                {
                    break;
                }

                result = keyFrame.Value;
            }

            return result;
        }

        protected override void OnInitialized(DesignTimeContentObject specification)
        {
            base.OnInitialized(specification);
            // The elements are copied in time order; equal times keep their stored order.
            _keyFrames = specification.GetPropertyValue<CollectionPropertyValue<KeyValuePair<long, TStepValueType>>, CollectionPropertyValue<KeyValuePair<long, TStepValueType>>>(_keyFramesPropertyDescriptor)?.Elements.OrderBy(keyFrame => keyFrame.Key).ToList();
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Description == _keyFramesPropertyDescriptor)
            {
                _keyFrames = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, TStepValueType>>>)property).Value?.Elements.OrderBy(keyFrame => keyFrame.Key).ToList();
            }
        }
    }
}
