/*
 * Keeps the fixed category label strings for ActionPad controls in one place as static readonly
 * fields, so every user reads the same text from this class.
 */
namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    class ControlsCategoryDescriptions
    {
        #region Public Scripting Properties

        public static readonly string Background = "ActionPad Background";
        public static readonly string BackgroundImage = "ActionPad Background Image";
        public static readonly string ImageAlignment = "ActionPad Image Alignment";
        public static readonly string TextSettings = "ActionPad Text Settings";
        /// <summary>
        /// Unlike the other labels in this class, this one has no "ActionPad" prefix.
        /// </summary>
        public static readonly string TabBarBackground = "Tab Bar Background";
        #endregion
    }
}
