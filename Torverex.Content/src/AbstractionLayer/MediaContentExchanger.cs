/*
 * Stages medium swaps for video and image effects in a deep-cloned scratch copy of a design-time
 * content model, then writes the staged values back to the source objects when asked. The public
 * exchange methods look up the effect and the medium, clone the effect into the scratch model and
 * set the new medium, black threshold, aspect ratio, repeat flag and frame rate on that clone.
 * Apply hands every clone to DesignTimeContentHelper.UpdateObjectProperties inside the
 * synchronization target and then discards the scratch model, while Reset discards it without
 * writing anything. While a scratch model exists, element changes in the source model add or
 * remove clones so both stay aligned. The scratch model and its mapping are static, so every
 * instance shares them under one lock.
 */
namespace Torverex.Content.AbstractionLayer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Torverex.Base.Utils;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.Threading;
    using Torverex.Content.MediaLibrary;
    using Torverex.Content.Model;
    using Torverex.Content.Model.ColorEffects;
    using Torverex.Content.Model.ColorEffects.Effects;
    using Torverex.Content.Properties;

    using AspectRatioMode = Torverex.Contracts.Content.AspectRatioMode;

    internal class MediaContentExchanger : IMediaContentExchanger
    {
        #region Static fields

        /// <summary>
        /// Guards the static scratch model and mapping below; because both are static, this lock is
        /// shared by every instance.
        /// </summary>
        private static readonly object _modelAccessLock = new object();
        /// <summary>
        /// Created lazily by CloneContentObject. Null means nothing is staged, which makes Apply
        /// return false.
        /// </summary>
        private static DesignTimeContent _clonedDesignTimeModel;
        /// <summary>
        /// Maps each source object to its clone in the scratch model. It holds every pair a deep
        /// clone produced, not just the effect that was asked for.
        /// </summary>
        private static readonly Dictionary<DesignTimeContentObject, DesignTimeContentObject> _clonedObjectsMapping;

        #endregion

        #region Private fields

        private readonly DesignTimeContent _designTimeContent;
        private readonly MediaManager _mediaManager;
        private readonly ISynchronizationTarget _synchronizationTarget;
        private bool _isDisposed;

        #endregion

        #region Construction and Destruction

        static MediaContentExchanger()
        {
            _clonedObjectsMapping = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();
        }

        public MediaContentExchanger(DesignTimeContent designTimeContent, MediaManager mediaManager, ISynchronizationTarget synchronizationTarget)
        {
            _designTimeContent = designTimeContent ?? throw new ArgumentNullException("designTimeContent");
            _mediaManager = mediaManager ?? throw new ArgumentNullException("mediaManager");
            _synchronizationTarget = synchronizationTarget ?? throw new ArgumentNullException("synchronizationTarget");

            // Keeps the scratch model in step with the source model; Dispose removes this handler
            // again.
            _designTimeContent.ElementsChanged += HandleSourceDesignTimeContentElementsChanged;
        }

        #endregion

        #region Public methods

        public void Dispose()
        {
            // Repeated calls do nothing. Reset clears the static scratch state, so disposing one
            // instance also drops changes staged through any other instance.
            if (!_isDisposed)
            {
                _isDisposed = true;
                _designTimeContent.ElementsChanged -= HandleSourceDesignTimeContentElementsChanged;
                Reset();
            }
        }

        /// <summary>
        /// An unknown effect or medium id throws ArgumentException. The change is only staged on a
        /// clone and reaches the source model when Apply runs.
        /// </summary>
        public void ExchangeMedium(Guid effectId, Guid newMediumId, double? blackLevel = null, AspectRatioMode? aspectRatio = null)
        {
            var sourceEffect = _designTimeContent.Find(effectId);
            if (sourceEffect == null)
            {
                throw new ArgumentException(string.Format(Resources.ArgumentExceptionUnknownEffectId, effectId));
            }

            var newMedium = _mediaManager.FindById(newMediumId);
            if (newMedium == null)
            {
                throw new ArgumentException(string.Format(Resources.ArgumentExceptionUnknownMediaId, newMediumId));
            }

            // Passed by ref so the private overload can swap in the staged clone.
            ExchangeMedium(ref sourceEffect, newMedium, blackLevel, aspectRatio);
        }

        public void ExchangeVideo(Guid effectId, Guid newMediumId, double? blackLevel = null, bool? repeatVideo = null, double? frameRate = null, AspectRatioMode? aspectRatio = null)
        {
            var sourceEffect = _designTimeContent.Find(effectId);
            if (sourceEffect == null)
            {
                throw new ArgumentException(string.Format(Resources.ArgumentExceptionUnknownEffectId, effectId));
            }

            var newMedium = _mediaManager.FindById(newMediumId);
            if (newMedium == null)
            {
                throw new ArgumentException(string.Format(Resources.ArgumentExceptionUnknownMediaId, newMediumId));
            }

            // After this call sourceEffect refers to the clone, so the repeat and frame-rate
            // values below land on the staged copy, not on the source object.
            ExchangeMedium(ref sourceEffect, newMedium, blackLevel, aspectRatio);

            if (repeatVideo != null)
            {
                sourceEffect.SetPropertyValue(MediaVideoEffect.PropertyRepeat, repeatVideo.Value);
            }

            if (frameRate != null)
            {
                sourceEffect.SetPropertyValue(MediaVideoEffect.PropertyFps, frameRate.Value);
            }
        }

        /// <summary>
        /// Returns false when nothing is staged. The lock is released before the write-back, and
        /// Reset afterwards empties the scratch state even if other instances staged into it.
        /// </summary>
        public bool Apply()
        {
            lock (_modelAccessLock)
            {
                if (_clonedDesignTimeModel == null)
                {
                    return false;
                }
            }

            UpdateObjectProperties();

            Reset();

            return true;
        }

        public void Reset()
        {
            lock (_modelAccessLock)
            {
                if (_clonedDesignTimeModel != null)
                {
                    _clonedDesignTimeModel.Reset();
                    _clonedDesignTimeModel = null;
                }

                _clonedObjectsMapping.Clear();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Does nothing while nothing is staged. Removed source objects lose their clone and
        /// mapping entry. Added source objects are cloned so that Apply covers them too.
        /// </summary>
        private void HandleSourceDesignTimeContentElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_clonedDesignTimeModel != null)
            {
                if (e.OldItems != null)
                {
                    foreach (DesignTimeContentObject oldItem in e.OldItems)
                    {
                        lock (_modelAccessLock)
                        {
                            DesignTimeContentObject clonedItem;
                            if (_clonedObjectsMapping.TryGetValue(oldItem, out clonedItem))
                            {
                                _clonedObjectsMapping.Remove(oldItem);
                                _clonedDesignTimeModel.Remove(clonedItem);
                            }
                        }
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (DesignTimeContentObject item in e.NewItems)
                    {
                        // Returns the existing clone when the item is already mapped, so an item
                        // reported twice is not cloned twice.
                        CloneContentObject(item);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the effect and medium, stages the change on a clone of the effect, and
        /// replaces the caller's reference with that clone. The medium must be a file, and the
        /// effect must be a kind of video or image effect.
        /// </summary>
        private void ExchangeMedium(ref DesignTimeContentObject effect, IMediaLibraryItemInternal newMedium, double? blackLevel, AspectRatioMode? aspectRatio)
        {
            #region Precondition checks

            if (effect == null)
            {
                throw new ArgumentNullException("effect");
            }

            if (newMedium == null)
            {
                throw new ArgumentNullException("newMedium");
            }

            if (newMedium.ItemType != MediaTopologyType.File)
            {
                throw new ArgumentException(Resources.ArgumentExceptionWrongMediaType);
            }

            if (!effect.Type.ContentClass.IsKindOf(MediaVideoEffect.Class) && !effect.Type.ContentClass.IsKindOf(MediaImageEffect.Class))
            {
                throw new ArgumentException(Resources.ArgumentExceptionWrongEffectType);
            }

            #endregion

            var clonedEffect = CloneContentObject(effect);

            if (clonedEffect == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationFailedToCloneEffect);
            }

            if (aspectRatio != null)
            {
                clonedEffect.SetPropertyValue(AspectRatioAdaptable.PropertyRatio, aspectRatio.Value.ToAspectRatioModeInternal());
            }

            // The medium category must match the effect class. For example, an image medium on a
            // video effect matches neither branch and throws below.
            if (newMedium.Category == MediaFileType.Video && clonedEffect.Type.ContentClass.IsKindOf(MediaVideoEffect.Class))
            {
                clonedEffect.SetPropertyValue(MediaVideoEffect.PropertyVideo, (IMediaLibraryVideoItemInternal)newMedium);

                if (blackLevel != null)
                {
                    // Keeps the threshold in the range 0 to 100, so 120 becomes 100 and -5 becomes
                    // 0.
                    clonedEffect.SetPropertyValue(MediaVideoEffect.PropertyBlackThreshold, Math.Clamp(blackLevel.Value, 0d, 100d));
                }
            }
            else if (newMedium.Category == MediaFileType.Image && clonedEffect.Type.ContentClass.IsKindOf(MediaImageEffect.Class))
            {
                clonedEffect.SetPropertyValue(MediaImageEffect.PropertyImage, (IMediaLibraryImageItemInternal)newMedium);

                if (blackLevel != null)
                {
                    clonedEffect.SetPropertyValue(MediaImageEffect.PropertyBlackThreshold, Math.Clamp(blackLevel.Value, 0d, 100d));
                }
            }
            else
            {
                throw new ArgumentException(Resources.ArgumentExceptionWrongEffectType);
            }

            // The caller now holds the clone, so later property changes go to the staged copy.
            effect = clonedEffect;
        }

        /// <summary>
        /// Returns the clone of the given object, creating the scratch model on first use. An
        /// object that is already mapped returns its existing clone; otherwise a deep clone is made
        /// in the scratch model. A null result is returned without being recorded, and
        /// ExchangeMedium turns it into an InvalidOperationException.
        /// </summary>
        private DesignTimeContentObject CloneContentObject(DesignTimeContentObject contentObject)
        {
            if (contentObject == null)
            {
                throw new ArgumentNullException("contentObject");
            }

            lock (_modelAccessLock)
            {
                if (_clonedDesignTimeModel == null)
                {
                    _clonedDesignTimeModel = new DesignTimeContent("CMSTempModel");
                }

                DesignTimeContentObject clonedObject;
                if (!_clonedObjectsMapping.TryGetValue(contentObject, out clonedObject))
                {
                    Dictionary<DesignTimeContentObject, DesignTimeContentObject> mapping;
                    clonedObject = _clonedDesignTimeModel.CreateDeepClone(contentObject, out mapping);
                    if (clonedObject != null)
                    {
                        // Records every pair from the deep clone, so objects cloned along with the
                        // effect are reused later instead of being cloned again.
                        foreach (var pair in mapping) _clonedObjectsMapping[pair.Key] = pair.Value;
                    }
                }

                return clonedObject;
            }
        }

        /// <summary>
        /// Inverts the mapping to clone to source and snapshots the clones while holding the lock.
        /// The updates then run inside the synchronization target after the lock is released, so
        /// the model lock is not held during that call.
        /// </summary>
        private void UpdateObjectProperties()
        {
            Dictionary<DesignTimeContentObject, DesignTimeContentObject> inverseMapping = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>(_clonedObjectsMapping.Count);
            IList<DesignTimeContentObject> copyOfObjects;

            lock (_modelAccessLock)
            {
                foreach (var pair in _clonedObjectsMapping)
                {
                    inverseMapping[pair.Value] = pair.Key;
                }

                copyOfObjects = _clonedObjectsMapping.Values.ToList();
            }

            _synchronizationTarget.ExecuteSynchronized(() =>
                {
                    foreach (var clonedObject in copyOfObjects)
                    {
                        // The inverse mapping is passed by ref, so the helper may replace the
                        // dictionary that later iterations receive.
                        DesignTimeContentHelper.UpdateObjectProperties(ref inverseMapping, clonedObject);
                    }
                });
        }

        #endregion
    }
}
