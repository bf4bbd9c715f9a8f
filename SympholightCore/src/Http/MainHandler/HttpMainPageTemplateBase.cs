using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.MainHandler
{
    /// <summary>
    /// Base of the start page template: the text writing of the web interface's templates.
    /// </summary>
    internal class HttpMainPageTemplateBase : WebUiTemplateBase
    {
    }
}
