using Torverex.Contracts.Internal;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// The frame of every page of the web interface: title, menu and content.
    /// </summary>
    internal sealed class RootTemplate : WebUiTemplateBase
    {
        private readonly IPlatformFeatures _platformFeatures;

        public RootTemplate(IPlatformFeatures platformFeatures)
        {
            _platformFeatures = platformFeatures;
            Title = "Sympholight Web Interface";
        }

        public string Title { get; set; }

        public string Menu { get; set; }

        public string Content { get; set; }

        public override string TransformText()
        {
            Write("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n\t<meta charset=\"utf-8\">\r\n\t<title>" + Html(Title) + "</title>\r\n");
            Write("\t<link rel=\"stylesheet\" type=\"text/css\" href=\"/webui/style.css\">\r\n</head>\r\n<body>\r\n");
            Write("\t<div id=\"header\"><h1>" + Html(Title) + "</h1>\r\n\t\t<p>Version " + Html(AdministrativeWebUi.ServerVersion) + "</p></div>\r\n");
            Write("\t<div id=\"menu\">\r\n" + Menu + "\r\n\t</div>\r\n");
            Write("\t<div id=\"content\">\r\n" + Content + "\r\n\t</div>\r\n");
            Write("</body>\r\n</html>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
