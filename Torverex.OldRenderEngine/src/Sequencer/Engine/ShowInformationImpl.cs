/*
 * A runtime show-information object that refreshes a date-time property and runs an ordered list
 * of post-render steps each time UpdateShow is called. Opacity and the step list come from
 * property-change notifications. UpdateShow and OnPropertyChanged both take _sync, so the list is
 * never rebuilt while it is being iterated.
 */
using System;
using System.Collections.Generic;

using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Effects;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    public sealed class ShowInformationImpl : RuntimeContentObject
    {
        private readonly object _sync = new object();

        private readonly List<PostRenderEffectImpl> _postRenderSteps = new List<PostRenderEffectImpl>();

        private readonly IDateTimeProvider _dateTimeProvider;

        private float _opacity;

        public ShowInformationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator, IDateTimeProvider dateTimeProvider)
            : base(owner, ShowInformation.Type, id, designTimeObjectIdentificator)
        {
            _dateTimeProvider = dateTimeProvider;
            // The cached opacity starts from the current property value; later changes arrive
            // through OnPropertyChanged.
            _opacity = GetPropertyValue(ShowInformation.PropertyOpacity);

            // we don't register these properties but directly set them
            SetPropertyValueInternal(ShowInformation.PropertyDateTime, _dateTimeProvider.Now);
        }

        public void UpdateShow(Sequencer sequencer, IStageState state)
        {
            lock (_sync)
            {
                var now = _dateTimeProvider.Now;

                // Only the seconds component is compared. For example, 12:00:05 followed by
                // 12:01:05 does not update the property, while 12:00:05 followed by 12:00:06 does.
                if (GetProperty(ShowInformation.PropertyDateTime).Value.Second != now.Second)
                    SetPropertyValueInternal(ShowInformation.PropertyDateTime, now);

                // The stored opacity is a percentage, and the steps receive a fraction; for
                // example, 50 becomes 0.5.
                var opacity = _opacity / 100;

                for (int i = 0; i < _postRenderSteps.Count; i++)
                {
                    var step = _postRenderSteps[i];
                    // Steps run in list order, and each receives the same opacity.
                    step.Transform(sequencer, state, opacity);
                }
            }
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            lock (_sync)
            {
                if (property.Description == ShowInformation.PropertyOpacity)
                {
                    // Only the cached value is updated here; it takes effect on the next
                    // UpdateShow.
                    _opacity = ((RuntimeProperty<float>)property).Value;
                }
                else if (property.Description == ShowInformation.PropertyPostRenderSteps)
                {
                    SetPostRenderSteps(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
                }
            }
        }

        private void SetPostRenderSteps(IList<RuntimeContentObject> value)
        {
            // The list is rebuilt from scratch, so a null value leaves it empty and no steps run.
            _postRenderSteps.Clear();

            if (value != null)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    // Entries that are not PostRenderEffectImpl are skipped without error.
                    var step = value[i] as PostRenderEffectImpl;

                    if (step != null)
                    {
                        _postRenderSteps.Add(step);
                    }
                }
            }
        }
    }
}
