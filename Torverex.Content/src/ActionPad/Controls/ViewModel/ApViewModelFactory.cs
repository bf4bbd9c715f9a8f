/*
 * Abstract base for view model factories: it holds the content type a factory serves together with
 * the property control and media manager, which subclasses such as ApToggleButtonViewModelFactory
 * hand to each view model they build in CreateInstance.
 */
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public abstract class ApViewModelFactory
    {
        private readonly ContentObjectType _type;
        private readonly IActionPadPropertyControl _actionPadPropertyControl;
        private readonly MediaManager _mediaManager;

        protected ApViewModelFactory(ContentObjectType type, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            _type = type;
            _actionPadPropertyControl = actionPadPropertyControl;
            _mediaManager = mediaManager;
        }

        /// <summary>
        /// Set once in the constructor from the content type the subclass builds view models for.
        /// </summary>
        public ContentObjectType Type => _type;

        public IActionPadPropertyControl ActionPadPropertyControl => _actionPadPropertyControl;

        public MediaManager MediaManager => _mediaManager;

        public abstract ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject);
    }
}
