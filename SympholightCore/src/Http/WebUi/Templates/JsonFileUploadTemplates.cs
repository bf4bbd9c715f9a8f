using System.Web;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// JSON answer to a successful file upload.
    /// </summary>
    internal sealed class JsonFileUploadSuccessTemplate : WebUiTemplateBase
    {
        public JsonFileUploadSuccessTemplate(string fileName, string message)
        {
            FileName = fileName;
            Message = message;
        }

        public string FileName { get; }

        public string Message { get; }

        public override string TransformText()
        {
            Write("{\"success\":true,\"fileName\":\"" + HttpUtility.JavaScriptStringEncode(FileName) + "\",\"message\":\"" + HttpUtility.JavaScriptStringEncode(Message) + "\"}");
            return GenerationEnvironment.ToString();
        }
    }

    /// <summary>
    /// JSON answer to a failed file upload.
    /// </summary>
    internal sealed class JsonFileUploadErrorTemplate : WebUiTemplateBase
    {
        public JsonFileUploadErrorTemplate(string fileName, string errorMessage)
        {
            FileName = fileName;
            ErrorMessage = errorMessage;
        }

        public string FileName { get; }

        public string ErrorMessage { get; }

        public override string TransformText()
        {
            Write("{\"success\":false,\"fileName\":\"" + HttpUtility.JavaScriptStringEncode(FileName) + "\",\"error\":\"" + HttpUtility.JavaScriptStringEncode(ErrorMessage) + "\"}");
            return GenerationEnvironment.ToString();
        }
    }
}
