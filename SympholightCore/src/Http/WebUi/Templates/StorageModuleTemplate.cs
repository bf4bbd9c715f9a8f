namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Use of the media library's drive and the storage actions.
    /// </summary>
    internal sealed class StorageModuleTemplate : WebUiTemplateBase
    {
        public StorageModuleTemplate(int progress, string progressText, string successMessage)
        {
            Progress = progress;
            ProgressText = progressText;
            SuccessMessage = successMessage;
        }

        /// <summary>
        /// Used share of the drive in percent.
        /// </summary>
        public int Progress { get; }

        public string ProgressText { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginTab("Storage");
            WriteMessages(null, null, SuccessMessage);
            Write("<p><progress max=\"100\" value=\"" + Progress + "\">" + Progress + " %</progress> " + Html(ProgressText) + "</p>\r\n");
            Write("<form method=\"post\"><input type=\"hidden\" name=\"actionId\" value=\"unloadShow\"><input type=\"submit\" value=\"Delete project\"></form>\r\n");
            Write("<form method=\"post\"><input type=\"hidden\" name=\"actionId\" value=\"tidyUpMediaLibrary\"><input type=\"submit\" value=\"Remove unused media content\"></form>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
