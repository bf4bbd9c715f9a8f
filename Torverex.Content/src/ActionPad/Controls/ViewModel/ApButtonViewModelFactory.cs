/*
 * Builds button view models for design-time content objects; the factory is registered under the
 * button content type through the base class. GetInstance keeps one shared factory, and
 * CreateInstance gives each new view model that factory's property control and media manager.
 */
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Content.ActionPad.Controls.ContentModel;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApButtonViewModelFactory : ApViewModelFactory
    {
        private static ApButtonViewModelFactory _this;

        public ApButtonViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : 
            base(ApButton.Type, actionPadPropertyControl, mediaManager)
        {
        }

        public static ApButtonViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            // The instance is created lazily. Once it exists, later calls return it and ignore the
            // arguments they pass.
            if (_this != null)
            {
                return _this;
            }

            _this = new ApButtonViewModelFactory(actionPadPropertyControl, mediaManager);
            return _this;
        }

        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
        {
            return new ApButtonViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
        }
    }
}
