/*
 * Supplies one shared factory that builds a password text view model for each design-time content
 * object. GetInstance creates the factory on its first call and afterwards returns that same
 * object, ignoring the arguments of later calls. CreateInstance hands each new view model the
 * property control and media manager the factory was built with.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApPasswordTextViewModelFactory : ApViewModelFactory
    {
        #region Field
        /// <summary>
        /// Holds the object returned by GetInstance; it is null until the first call and is never
        /// replaced after that.
        /// </summary>
        private static ApPasswordTextViewModelFactory _instance = null;
        #endregion

        #region Constructor
        public ApPasswordTextViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
            : base(ApPasswordText.Type, actionPadPropertyControl, mediaManager)
        { 
        }
        #endregion

        #region Public Function
        public static ApPasswordTextViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager)
        {
            if (_instance != null)
                return _instance;
            _instance = new ApPasswordTextViewModelFactory(actionPadPropertyControl, mediaManager);
            return _instance;
        }

        /// <summary>
        /// Returns a fresh view model on every call, even for the same content object.
        /// </summary>
        public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
        {
            return new ApPasswordTextViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
        }
        #endregion
    }
}
