namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Buttons to start and stop capturing network packets.
    /// </summary>
    internal sealed class NetworkDumpModuleTemplate : WebUiTemplateBase
    {
        public NetworkDumpModuleTemplate(string errorMessage, string resultMessage)
        {
            ErrorMessage = errorMessage;
            ResultMessage = resultMessage;
        }

        public string ErrorMessage { get; }

        public string ResultMessage { get; }

        public override string TransformText()
        {
            BeginTab("Capture Network Packets");
            WriteMessages(ErrorMessage, null, ResultMessage);
            Write("<form method=\"post\" action=\"/webui/maintenance\"><input type=\"hidden\" name=\"taskId\" value=\"capture\">" +
                  "<button type=\"submit\" name=\"capture\" value=\"captureStart\">Start capture</button> " +
                  "<button type=\"submit\" name=\"capture\" value=\"captureStop\">Stop all captures</button></form>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
