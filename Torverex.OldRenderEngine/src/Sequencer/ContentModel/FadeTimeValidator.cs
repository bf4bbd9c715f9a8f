/*
 * Keeps the fade-in and fade-out lengths of sequence items within the item's length by listening
 * to property changes on design-time content and shrinking fades that overflow. The handler
 * records which fade configuration each item uses, then calls FixTimes, which reads current values
 * and writes corrected lengths back. A fade-in change trims the fade-in, while a fade-out or item
 * length change trims the fade-out. Cleanup detaches the handler that the constructor attached.
 */
namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    using System.Collections.Generic;

    using Torverex.Content.Model;

    public sealed class FadeTimeValidator
    {
        #region Fields

        private readonly DesignTimeContent designTimeContent;
        /// <summary>
        /// These map each sequence item to its fade configuration as last seen in a change event.
        /// Items whose fade never changed after construction are absent, so a fade length edit does
        /// not reach them. A cleared fade leaves the item mapped to null.
        /// </summary>
        private readonly Dictionary<DesignTimeContentObject, DesignTimeContentObject> fadeIns = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();
        private readonly Dictionary<DesignTimeContentObject, DesignTimeContentObject> fadeOuts = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();

        #endregion

        #region Constructors

        public FadeTimeValidator(DesignTimeContent designTimeContent)
        {
            this.designTimeContent = designTimeContent;
            this.designTimeContent.PropertyChanged += this.DesignTimePropertyChanged;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Detaches from the content's PropertyChanged event and drops the item mappings. After
        /// this the validator no longer adjusts anything.
        /// </summary>
        public void Cleanup()
        {
            this.designTimeContent.PropertyChanged -= this.DesignTimePropertyChanged;

            this.fadeIns.Clear();
            this.fadeOuts.Clear();
        }

        #endregion

        #region Non-Public Methods

        private void DesignTimePropertyChanged(object sender, DesignTimePropertyEventArgs e)
        {
            if (e.Property.Description == SequenceItem.PropertyFadeInConfiguration)
            {
                this.fadeIns[e.Property.OwnerObject] = e.Property.Value as DesignTimeContentObject;
                FixTimes(e.Property.OwnerObject);
            }
            else if (e.Property.Description == SequenceItem.PropertyFadeOutConfiguration)
            {
                this.fadeOuts[e.Property.OwnerObject] = e.Property.Value as DesignTimeContentObject;
                FixTimes(e.Property.OwnerObject, true);
            }
            else if (e.Property.Description == SequenceItem.PropertyLength)
            {
                FixTimes(e.Property.OwnerObject, true);
            }
            else if (e.Property.Description == FadeConfiguration.PropertyLength)
            {
                // Every item owning this fade configuration as its fade-in or fade-out is fixed.
                foreach (KeyValuePair<DesignTimeContentObject, DesignTimeContentObject> kvp in this.fadeIns)
                {
                    if (kvp.Value == e.Property.OwnerObject)
                    {
                        FixTimes(kvp.Key);
                    }
                }

                foreach (KeyValuePair<DesignTimeContentObject, DesignTimeContentObject> kvp in this.fadeOuts)
                {
                    if (kvp.Value == e.Property.OwnerObject)
                    {
                        FixTimes(kvp.Key, true);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps fade-in plus fade-out from exceeding the item length, and adjustingFadeOut chooses
        /// which fade is trimmed. For example, with length 10, fade-in 4 and fade-out 8, adjusting
        /// the fade-out gives 10 - 4 = 6; otherwise the fade-in becomes 10 - 8 = 2.
        /// </summary>
        private static void FixTimes(DesignTimeContentObject o, bool adjustingFadeOut = false)
        {
            long length = o.GetPropertyValue(SequenceItem.PropertyLength);
            DesignTimeContentObject fadeIn = o.GetPropertyValue(SequenceItem.PropertyFadeInConfiguration);
            DesignTimeContentObject fadeOut = o.GetPropertyValue(SequenceItem.PropertyFadeOutConfiguration);
            if (fadeIn != null && fadeOut != null)
            {
                long fadeInLength = fadeIn.GetPropertyValue(FadeConfiguration.PropertyLength);
                long fadeOutLength = fadeOut.GetPropertyValue(FadeConfiguration.PropertyLength);
                if (adjustingFadeOut)
                {
                    // A fade-in alone longer than the item leaves no room, so the fade-out is
                    // zeroed and the fade-in is clamped to the length. For example, a fade-in of
                    // 12 in length 10 becomes 10, with a fade-out of 0.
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
            else if (fadeIn != null)
            {
                if (fadeIn.GetPropertyValue(FadeConfiguration.PropertyLength) > length)
                {
                    fadeIn.SetPropertyValue(FadeConfiguration.PropertyLength, length);
                }
            }
            else if (fadeOut?.GetPropertyValue(FadeConfiguration.PropertyLength) > length)
            {
                fadeOut.SetPropertyValue(FadeConfiguration.PropertyLength, length);
            }
        }

        #endregion
    }
}
