namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form to upload a licence upgrade file.
    /// </summary>
    internal sealed class LicenseUploadCreditsModuleTemplate : WebUiTemplateBase
    {
        public LicenseUploadCreditsModuleTemplate(string message, string successMessage)
        {
            Message = message;
            SuccessMessage = successMessage;
        }

        public string Message { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginForm("Upload License Upgrade", null, true, "?fileHandler");
            WriteMessages(Message, null, SuccessMessage);
            Write("<tr><th><label for=\"upgradeFile\">Upgrade file</label></th><td><input type=\"file\" id=\"upgradeFile\" name=\"upgradeFile\"></td></tr>\r\n");
            EndForm("Upload");
            return GenerationEnvironment.ToString();
        }
    }
}
