namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// A titled block of the page holding HTML content.
    /// </summary>
    internal sealed class TabTemplate : WebUiTemplateBase
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public override string TransformText()
        {
            Write("<div class=\"tab\">\r\n\t<h2>" + Html(Title) + "</h2>\r\n" + Content + "\r\n</div>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
