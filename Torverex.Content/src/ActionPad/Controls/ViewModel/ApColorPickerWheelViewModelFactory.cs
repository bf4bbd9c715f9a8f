/*
 * Builds color-wheel picker view models for design-time content objects; the factory is registered
 * under the color-wheel content type through the base class. GetInstance keeps one shared factory,
 * and CreateInstance gives each new view model that factory's property control and media manager.
 */
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Content.ActionPad.Controls.ContentModel;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApColorPickerWheelViewModelFactory : ApViewModelFactory
    {
        private static ApColorPickerWheelViewModelFactory _this;

        public ApColorPickerWheelViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : 
            base(ApColorPickerWheel.Type, actionPadPropertyControl, mediaManager)
        {
        }

        public static ApColorPickerWheelViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            // The instance is created lazily. Once it exists, later calls return it and ignore the
            // arguments they pass.
            if (_this != null)
            {
                return _this;
            }

            _this = new ApColorPickerWheelViewModelFactory(actionPadPropertyControl, mediaManager);
            return _this;
        }

        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
        {
            return new ApColorPickerWheelViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
        }
    }
}
