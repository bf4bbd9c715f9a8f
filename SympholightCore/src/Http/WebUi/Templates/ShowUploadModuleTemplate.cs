namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Upload of a project file that replaces the current project; warns when the current project
    /// has unsaved changes, which the upload discards.
    /// </summary>
    internal sealed class ShowUploadModuleTemplate : WebUiTemplateBase
    {
        public ShowUploadModuleTemplate(bool isDirty, string errorMessage, string successMessage)
        {
            IsDirty = isDirty;
            ErrorMessage = errorMessage;
            SuccessMessage = successMessage;
        }

        public bool IsDirty { get; }

        public string ErrorMessage { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginForm("Upload Project", null, true, "upload/fileHandler.html");
            WriteMessages(ErrorMessage, IsDirty ? "The current project has unsaved changes; they are lost when an uploaded project is loaded." : null, SuccessMessage);
            Write("<tr><th><label for=\"showFile\">Project file</label></th><td><input type=\"file\" id=\"showFile\" name=\"showFile\"></td></tr>\r\n");
            EndForm("Upload");
            return GenerationEnvironment.ToString();
        }
    }
}
