/*
 * A blended effect for video playback. It adds a video name, repeat flag, frame rate and black
 * threshold to the same config namespace, using the read-default and stage-or-create pattern of
 * BlendedEffect. The UpdatePropertyValues override fills only these fields for MediaVideoEffect
 * objects and hands any other class to the base version. EffectRepositoryContentObserver calls it
 * first on the video object and then on each owner, so owners such as sequence items still set
 * timing, target and opacity through the base code.
 */
using Torverex.Base.Utils;
using Torverex.Content;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.KeyValueStore;
using System;
using Torverex.Content.Model.ColorEffects.Effects;
using System.Runtime.ConstrainedExecution;
using Torverex.Contracts.Internal.Content;

namespace Torverex.OldRenderEngine.Repository
{
    public class VideoEffect : BlendedEffect
    {


        /// <summary>
        /// Keys within the inherited config namespace, alongside the BlendedEffect keys.
        /// </summary>
        public static readonly string VideoProperty = "Repository.Blended.Video";
        public static readonly string RepeatProperty = "Repository.Blended.Repeat";
        public static readonly string FpsProperty = "Repository.Blended.Fps";
        public static readonly string BlackThresholdProperty = "Repository.Blended.BlackThreshold";

        public VideoEffect(
            IStoredRepositoryAccessor database,
            string repositoryIdentifier,
            string identifier,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory)
            : base(database, repositoryIdentifier, Type, identifier, propertyFactory, propertySetFactory)
        {
        }

        /// <summary>
        /// Stores the video's display name as text, not a reference to the video object; reads as
        /// an empty string when unset.
        /// </summary>
        public string Video
        {
            get
            {
                IStoredProperty<string> property;
                return _configNamespace.TryGetProperty(VideoProperty, out property) ? property.Value : string.Empty;
            }
            set
            {
                IStoredProperty<string> property;
                if (_configNamespace.TryGetProperty(VideoProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.String.Identifier, VideoProperty, value);
                }
            }
        }

        /// <summary>
        /// Reads as false when the key is absent.
        /// </summary>
        public bool Repeat
        {
            get
            {
                IStoredProperty<bool> property;
                return _configNamespace.TryGetProperty(RepeatProperty, out property) && property.Value;
            }
            set
            {
                IStoredProperty<bool> property;
                if (_configNamespace.TryGetProperty(RepeatProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Bool.Identifier, RepeatProperty, value);
                }
            }
        }

        /// <summary>
        /// An unset frame rate reads as 1, and the first write creates a Double-typed property.
        /// </summary>
        public double Fps
        {
            get
            {
                IStoredProperty<double> property;
                return _configNamespace.TryGetProperty(FpsProperty, out property) ? property.Value : 1;
            }
            set
            {
                IStoredProperty<double> property;
                if (_configNamespace.TryGetProperty(FpsProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Double.Identifier, FpsProperty, value);
                }
            }
        }

        /// <summary>
        /// An unset threshold reads as 1, the same fallback as Fps.
        /// </summary>
        public double BlackThreshold
        {
            get
            {
                IStoredProperty<double> property;
                return _configNamespace.TryGetProperty(BlackThresholdProperty, out property) ? property.Value : 1;
            }
            set
            {
                IStoredProperty<double> property;
                if (_configNamespace.TryGetProperty(BlackThresholdProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Double.Identifier, BlackThresholdProperty, value);
                }
            }
        }

        /// <summary>
        /// The type string that BlendedEffectFactory and the observer's class map match on.
        /// </summary>
        public static string Type = "Video";

        /// <summary>
        /// The branches exclude each other. A MediaVideoEffect object never reaches the base
        /// checks, so any sequence-item or opacity values on that same object are not copied by
        /// this call.
        /// </summary>
        public override void UpdatePropertyValues(DesignTimeContentObject effect)
        {
            if (effect.Type.ContentClass.IsKindOf(MediaVideoEffect.Class))
            {
                var video = effect.GetPropertyValue(MediaVideoEffect.PropertyVideo);
                // A missing video stores an empty name rather than null.
                Video = video != null ? video.DisplayName : string.Empty;
                Repeat = effect.GetPropertyValue(MediaVideoEffect.PropertyRepeat);
                Fps = effect.GetPropertyValue(MediaVideoEffect.PropertyFps);
                BlackThreshold = effect.GetPropertyValue(MediaVideoEffect.PropertyBlackThreshold);
            }
            else
            {
                base.UpdatePropertyValues(effect);
            }
        }
    }
}
