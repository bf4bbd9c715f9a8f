namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the sACN output settings.
    /// </summary>
    internal sealed class SACNSettingsModuleTemplate : WebUiTemplateBase
    {
        public SACNSettingsModuleTemplate(string errorMessage, string validationMessage, bool sacnEnabled, bool sacnUseOptimizedTiming)
        {
            ErrorMessage = errorMessage;
            ValidationMessage = validationMessage;
            SacnEnabled = sacnEnabled;
            SacnUseOptimizedTiming = sacnUseOptimizedTiming;
        }

        public string ErrorMessage { get; }

        public string ValidationMessage { get; }

        public bool SacnEnabled { get; }

        public bool SacnUseOptimizedTiming { get; }

        public override string TransformText()
        {
            BeginForm("sACN Settings", "SACNSettings");
            WriteMessages(ErrorMessage, null, ValidationMessage);
            WriteCheckBox("sACN enabled", "sacnEnabled", SacnEnabled);
            WriteCheckBox("Use optimized timing", "sacnUseOptimizedTiming", SacnUseOptimizedTiming);
            EndForm();
            return GenerationEnvironment.ToString();
        }
    }
}
