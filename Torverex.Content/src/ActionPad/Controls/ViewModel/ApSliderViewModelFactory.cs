/*
 * Supplies slider view models to the ActionPad designer. The factory registers for ApSlider.Type
 * through the base constructor and is shared through one lazily created static instance. For each
 * design-time content object it builds an ApSliderViewModel with the property control and media
 * manager it holds.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    /// <summary>
    /// Factory to create Slider view model
    /// </summary>
    public class ApSliderViewModelFactory : ApViewModelFactory
    {
        /// <summary>
        /// Shared instance returned by GetInstance; it stays null until the first call.
        /// </summary>
        private static ApSliderViewModelFactory _instance;

        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="actionPadPropertyControl"></param>
        /// <param name="mediaManager"></param>
        public ApSliderViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(ApSlider.Type, actionPadPropertyControl, mediaManager)
        {
        }

        /// <summary>
        /// GetInstance
        /// </summary>
        /// <param name="actionPadPropertyControl"></param>
        /// <param name="mediaManager"></param>
        /// <returns></returns>
        public static ApSliderViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            // After the first call the stored instance is returned and the new arguments are
            // ignored, so every caller shares the first property control and media manager.
            if (_instance != null)
            {
                return _instance;
            }
            _instance = new ApSliderViewModelFactory(actionPadPropertyControl, mediaManager);
            return _instance;
        }

        /// <summary>
        /// create instance
        /// </summary>
        /// <param name="designTimeContentObject"></param>
        /// <returns></returns>
        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
        {
            // A fresh view model is built per content object; only the factory itself is shared.
            return new ApSliderViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
        }
    }
}
