namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// The style sheet of the web interface.
    /// </summary>
    internal sealed class StyleTemplate : WebUiTemplateBase
    {
        public override string TransformText()
        {
            Write("body { font-family: Verdana, sans-serif; margin: 0; }\r\n");
            Write("#header { background: #121720; color: #eeeeee; padding: 8px 16px; }\r\n");
            Write("#menu ul { list-style: none; margin: 0; padding: 0; background: #5a5a5a; }\r\n");
            Write("#menu li { display: inline-block; }\r\n");
            Write("#menu a { display: block; padding: 8px 16px; color: #eeeeee; text-decoration: none; }\r\n");
            Write("#menu li.active a { background: #686868; }\r\n");
            Write("#content { padding: 16px; }\r\n");
            Write(".tab { border: 1px solid #cccccc; margin-bottom: 16px; padding: 8px; }\r\n");
            Write(".Error { color: #aa0000; }\r\n");
            Write("th { text-align: left; padding-right: 16px; }\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
