namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// One maintenance task: its description and a button that posts its task id.
    /// </summary>
    internal sealed class MaintenanceModuleTemplate : WebUiTemplateBase
    {
        public MaintenanceModuleTemplate(string taskId, string buttonText, string description, string errorMessage, string resultMessage)
        {
            TaskId = taskId;
            ButtonText = buttonText;
            Description = description;
            ErrorMessage = errorMessage;
            ResultMessage = resultMessage;
        }

        public string TaskId { get; }

        public string ButtonText { get; }

        public string Description { get; }

        public string ErrorMessage { get; }

        public string ResultMessage { get; }

        public override string TransformText()
        {
            BeginTab(ButtonText);
            WriteMessages(ErrorMessage, null, ResultMessage);
            Write("<p>" + Html(Description) + "</p>\r\n");
            Write("<form method=\"post\" action=\"/webui/maintenance\"><input type=\"hidden\" name=\"taskId\" value=\"" + Html(TaskId) + "\"><input type=\"submit\" value=\"" + Html(ButtonText) + "\"></form>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
