namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form to upload a device update file.
    /// </summary>
    internal sealed class OtaUpdateModuleTemplate : WebUiTemplateBase
    {
        public OtaUpdateModuleTemplate(string errorMessage, string resultMessage)
        {
            ErrorMessage = errorMessage;
            ResultMessage = resultMessage;
        }

        public string ErrorMessage { get; }

        public string ResultMessage { get; }

        public override string TransformText()
        {
            BeginForm("Device Update", null, true, "/webui/maintenance/update/fileHandler.html");
            WriteMessages(ErrorMessage, null, ResultMessage);
            Write("<tr><th><label for=\"updateFile\">Update file</label></th><td><input type=\"file\" id=\"updateFile\" name=\"updateFile\"></td></tr>\r\n");
            EndForm("Upload and update");
            return GenerationEnvironment.ToString();
        }
    }
}
