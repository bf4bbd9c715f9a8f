namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the blocked IP addresses of e:net and Art-Net and of the sACN interface.
    /// </summary>
    internal sealed class NetworkAdvancedSettingsModuleTemplate : WebUiTemplateBase
    {
        public NetworkAdvancedSettingsModuleTemplate(string enetBlockedIps, string artnetBlockedIps, string sacnLocalInterface, string errorMessage, string confirmMessage)
        {
            EnetBlockedIps = enetBlockedIps;
            ArtnetBlockedIps = artnetBlockedIps;
            SacnLocalInterface = sacnLocalInterface;
            ErrorMessage = errorMessage;
            ConfirmMessage = confirmMessage;
        }

        public string EnetBlockedIps { get; }

        public string ArtnetBlockedIps { get; }

        public string SacnLocalInterface { get; }

        public string ErrorMessage { get; }

        public string ConfirmMessage { get; }

        public override string TransformText()
        {
            BeginForm("Advanced Network Settings", "advancedSettings");
            WriteMessages(ErrorMessage, null, ConfirmMessage);
            WriteInput("Blocked e:net IP addresses", "enetFilter", EnetBlockedIps);
            WriteInput("Blocked Art-Net IP addresses", "artnetFilter", ArtnetBlockedIps);
            WriteInput("sACN local interface", "sacnLocalInterface", SacnLocalInterface);
            EndForm();
            return GenerationEnvironment.ToString();
        }
    }
}
