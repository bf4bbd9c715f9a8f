/*
 * Builds color picker view models for design-time content objects; the factory is registered under
 * the color picker content type through the base class. GetInstance keeps one shared factory, and
 * CreateInstance gives each new view model that factory's property control and media manager.
 */
using Torverex.Content.Model;
using Torverex.Content.MediaLibrary;
using Torverex.Content.ActionPad.Controls.ContentModel;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApColorPickerViewModelFactory : ApViewModelFactory
    {
        private static ApColorPickerViewModelFactory _this;

        public ApColorPickerViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : 
            base(ApColorPicker.Type, actionPadPropertyControl, mediaManager)
        {
        }

        public static ApColorPickerViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            // The instance is created lazily. Once it exists, later calls return it and ignore the
            // arguments they pass.
            if (_this != null)
            {
                return _this;
            }

            _this = new ApColorPickerViewModelFactory(actionPadPropertyControl, mediaManager);
            return _this;
        }

        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
        {
            return new ApColorPickerViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
        }
    }
}
