namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the Art-Net output settings.
    /// </summary>
    internal sealed class ArtNetSettingsModuleTemplate : WebUiTemplateBase
    {
        public ArtNetSettingsModuleTemplate(string errorMessage, string validationMessage, bool artNetEnabled, bool artNetSync, bool artNetUseOptimizedTiming, string artNetDefaultInterface)
        {
            ErrorMessage = errorMessage;
            ValidationMessage = validationMessage;
            ArtNetEnabled = artNetEnabled;
            ArtNetSync = artNetSync;
            ArtNetUseOptimizedTiming = artNetUseOptimizedTiming;
            ArtNetDefaultInterface = artNetDefaultInterface;
        }

        public string ErrorMessage { get; }

        public string ValidationMessage { get; }

        public bool ArtNetEnabled { get; }

        public bool ArtNetSync { get; }

        public bool ArtNetUseOptimizedTiming { get; }

        public string ArtNetDefaultInterface { get; }

        public override string TransformText()
        {
            BeginForm("Art-Net Settings", "ArtNetSettings");
            WriteMessages(ErrorMessage, null, ValidationMessage);
            WriteCheckBox("Art-Net enabled", "artNetEnabled", ArtNetEnabled);
            WriteCheckBox("Send ArtSync", "artNetSync", ArtNetSync);
            WriteCheckBox("Use optimized timing", "artNetUseOptimizedTiming", ArtNetUseOptimizedTiming);
            WriteInput("Default interface", "artNetDefaultInterface", ArtNetDefaultInterface);
            EndForm();
            return GenerationEnvironment.ToString();
        }
    }
}
