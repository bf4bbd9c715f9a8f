using System.Collections.Generic;
using System.Collections.Specialized;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Ensures that the lengths of the fade-in/fade-out effects are valid in relation
    /// to the fade-out/fade-in itself and each other.
    /// </summary>
    public sealed class FadeTimeValidator
    {
        /// <summary>
        /// Both maps are keyed by the sequence item and hold its last seen fade configuration,
        /// which may be null after a reference is cleared.
        /// </summary>
        private readonly DesignTimeContent designTimeContent;
        // Maps items to their fade-in configurations.
        private readonly Dictionary<DesignTimeContentObject, DesignTimeContentObject> fadeInConfigurations = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();
        // Maps items to their fade-out configurations.
        private readonly Dictionary<DesignTimeContentObject, DesignTimeContentObject> fadeOutConfigurations = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();

        /// <summary>
        /// Initializes fade time validation.
        /// </summary>
        public FadeTimeValidator(DesignTimeContent designTimeContent)
        {
            this.designTimeContent = designTimeContent;
            // Subscribing keeps this validator alive as long as designTimeContent; Cleanup must be
            // called to release it.
            this.designTimeContent.PropertyChanged += this.OnPropertyChanged;
            this.designTimeContent.ElementsChanged += this.OnElementsChanged;
        }

        /// <summary>
        /// Frees the memory that has been used.
        /// </summary>
        /// <remarks>
        /// This instance should be released when the edit data could not be changed.
        /// Cleanup method is implemented as opposition to the initialization.
        /// The garbage collector does clean references not after releasing this instance.
        /// </remarks>
        public void Cleanup()
        {
            // Unsubscribe before clearing the maps so no event can refill them afterwards.
            this.designTimeContent.PropertyChanged -= this.OnPropertyChanged;
            this.designTimeContent.ElementsChanged -= this.OnElementsChanged;
            this.fadeInConfigurations.Clear();
            this.fadeOutConfigurations.Clear();
        }

        private void OnPropertyChanged(object sender, DesignTimePropertyEventArgs args)
        {
            // FadeIn/FadeOut changed
            if (args.Property.Description == SequenceItem.PropertyFadeInConfiguration)
            {
                // Remember the owner so a later change to the configuration's own length can be
                // traced back to the item.
                this.fadeInConfigurations[args.Property.OwnerObject] = args.Property.Value as DesignTimeContentObject;
                // A new fade-in keeps it and trims the fade-out if both no longer fit in the item
                // length.
                ValidateFadeLengths(args.Property.OwnerObject, false);
            }
            else if (args.Property.Description == SequenceItem.PropertyFadeOutConfiguration)
            {
                this.fadeOutConfigurations[args.Property.OwnerObject] = args.Property.Value as DesignTimeContentObject;
                // A new fade-out keeps it and trims the fade-in if needed.
                ValidateFadeLengths(args.Property.OwnerObject, true);
            }
            else if (args.Property.Description == SequenceItem.PropertyLength)
            {
                // Reduce the fadeOut length
                ValidateFadeLengths(args.Property.OwnerObject, true);
            }
            // FadeLength changed
            else if (args.Property.Description == FadeConfiguration.PropertyLength)
            {
                // Every item using the configuration as its fade-in or fade-out is validated.
                foreach (var fadeIn in this.fadeInConfigurations)
                {
                    if (fadeIn.Value == args.Property.OwnerObject)
                    {
                        // Reduce the length first or the second conguration object
                        ValidateFadeLengths(fadeIn.Key, false);
                    }
                }

                foreach (var fadeOut in this.fadeOutConfigurations)
                {
                    if (fadeOut.Value == args.Property.OwnerObject)
                    {
                        // Reduce the length first or the second conguration object
                        ValidateFadeLengths(fadeOut.Key, true);
                    }
                }
            }
        }

        /// <summary>
        /// Removed items are dropped from both maps so they stop being validated and are not kept
        /// alive here.
        /// </summary>
        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Remove deleted item and correct list led to an invalid state
            if (args.OldItems != null)
            {
                for (var index = 0; index < args.OldItems.Count; index++)
                {
                    var removedItem = args.OldItems[index] as DesignTimeContentObject;
                    if (removedItem != null)
                    {
                        this.fadeInConfigurations.Remove(removedItem);
                        this.fadeOutConfigurations.Remove(removedItem);
                    }
                }
            }
        }

        /// <summary>
        /// reduceFadeOut selects which fade gives way when fade-in plus fade-out exceed the item
        /// length. Example: length 10, fade-in 4, fade-out 8 with reduceFadeOut true gives fade-out
        /// 6.
        /// </summary>
        private static void ValidateFadeLengths(DesignTimeContentObject item, bool reduceFadeOut)
        {
            // Get item length and the fade configurations
            var length = item.GetPropertyValue<long, long>(SequenceItem.PropertyLength);
            var fadeIn = item.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SequenceItem.PropertyFadeInConfiguration);
            var fadeOut = item.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SequenceItem.PropertyFadeOutConfiguration);
            // handle fade in and fade out
            if (fadeIn != null && fadeOut != null)
            {
                var fadeInLength = fadeIn.GetPropertyValue<long, long>(FadeConfiguration.PropertyLength);
                var fadeOutLength = fadeOut.GetPropertyValue<long, long>(FadeConfiguration.PropertyLength);
                // When the kept fade alone is longer than the item, it is clamped to the length
                // and the other fade becomes 0. Example: length 10, fade-in 12 gives fade-in 10
                // and fade-out 0.
                if (reduceFadeOut)
                {
                    // reduced fade out length
                    if (fadeInLength > length)
                    {
                        fadeOut.SetPropertyValue(FadeConfiguration.PropertyLength, 0L);
                        fadeIn.SetPropertyValue(FadeConfiguration.PropertyLength, length);
                    }
                    else if (fadeInLength + fadeOutLength > length)
                    {
                        fadeOut.SetPropertyValue(FadeConfiguration.PropertyLength, length - fadeInLength);
                    }
                }
                else
                {
                    // reduced fade in length
                    if (fadeOutLength > length)
                    {
                        fadeIn.SetPropertyValue(FadeConfiguration.PropertyLength, 0L);
                        fadeOut.SetPropertyValue(FadeConfiguration.PropertyLength, length);
                    }
                    else if (fadeInLength + fadeOutLength > length)
                    {
                        fadeIn.SetPropertyValue(FadeConfiguration.PropertyLength, length - fadeOutLength);
                    }
                }
            }
            else
            {
                // With a single fade, it is only clamped to the item length; reduceFadeOut has no
                // effect.
                if (fadeIn != null)
                {
                    if (fadeIn.GetPropertyValue<long, long>(FadeConfiguration.PropertyLength) > length)
                    {
                        fadeIn.SetPropertyValue(FadeConfiguration.PropertyLength, length);
                    }
                }
                else if (fadeOut?.GetPropertyValue<long, long>(FadeConfiguration.PropertyLength) > length)
                {
                    fadeOut.SetPropertyValue(FadeConfiguration.PropertyLength, length);
                }
            }
        }
    }
}
