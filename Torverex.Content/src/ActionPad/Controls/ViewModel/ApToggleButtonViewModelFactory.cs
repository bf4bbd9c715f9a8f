/*
 * Factory for toggle button view models, registered for the toggle button content type and shared
 * through GetInstance.
 */
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApToggleButtonViewModelFactory : ApViewModelFactory
    {
        private static ApToggleButtonViewModelFactory s_instance;

        public ApToggleButtonViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(ContentModel.ApToggleButton.Type, actionPadPropertyControl, mediaManager) { }

        public static ApToggleButtonViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            // Once the instance exists, the arguments of later calls are ignored and the first
            // call's property control and media manager stay in use.
            if (s_instance != null)
            {
                return s_instance;
            }
            s_instance = new ApToggleButtonViewModelFactory(actionPadPropertyControl, mediaManager);
            return s_instance;
        }

        /// <summary>
        /// Each call builds a new view model bound to this factory's property control and media
        /// manager.
        /// </summary>
        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject) => new ApToggleButtonViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
    }
}
