namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Download of the current project, without media (show.lprj) or with them (show.hfp); warns
    /// when the project has unsaved changes, which the download includes.
    /// </summary>
    internal sealed class ShowDownloadModuleTemplate : WebUiTemplateBase
    {
        public ShowDownloadModuleTemplate(bool isDirty)
        {
            IsDirty = isDirty;
        }

        public bool IsDirty { get; }

        public override string TransformText()
        {
            BeginTab("Download Project");
            WriteMessages(null, IsDirty ? "The project has unsaved changes; the download contains them." : null, null);
            Write("<p><a href=\"download/show.lprj\">Project without media (show.lprj)</a></p>\r\n");
            Write("<p><a href=\"download/show.hfp\">Project with media (show.hfp)</a></p>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
