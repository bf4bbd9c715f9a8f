namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the web server port and the login of the web interface.
    /// </summary>
    internal sealed class ServerSettingsModuleTemplate : WebUiTemplateBase
    {
        public ServerSettingsModuleTemplate(string webServerPort, string configUser, string errorMessage, string infoMessage, string successMessage)
        {
            WebServerPort = webServerPort;
            ConfigUser = configUser;
            ErrorMessage = errorMessage;
            InfoMessage = infoMessage;
            SuccessMessage = successMessage;
        }

        public string WebServerPort { get; }

        public string ConfigUser { get; }

        public string ErrorMessage { get; }

        public string InfoMessage { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginForm("Server Settings", "serverSettings");
            WriteMessages(ErrorMessage, InfoMessage, SuccessMessage);
            WriteInput("Web server port", "webServerPort", WebServerPort);
            WriteInput("User name", "configUser", ConfigUser);
            WriteInput("Password", "configPassword", string.Empty, "password");
            WriteInput("Confirm password", "configPasswordConfirm", string.Empty, "password");
            EndForm();
            return GenerationEnvironment.ToString();
        }
    }
}
