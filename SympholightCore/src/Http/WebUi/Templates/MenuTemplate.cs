using System.Collections.Generic;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// The menu of the web interface, marking the active entry.
    /// </summary>
    internal sealed class MenuTemplate : WebUiTemplateBase
    {
        private readonly MenuEntry _activeMenu;

        public MenuTemplate(MenuEntry activeMenu)
        {
            _activeMenu = activeMenu;
            Menus = new List<MenuEntry>();
        }

        public IList<MenuEntry> Menus { get; set; }

        public override string TransformText()
        {
            Write("<ul>\r\n");
            foreach (var menu in Menus)
            {
                Write("\t<li" + (menu == _activeMenu ? " class=\"active\"" : string.Empty) + "><a href=\"/webui/" + Html(menu.Uri) + "\">" + Html(menu.Title) + "</a></li>\r\n");
            }
            Write("</ul>");
            return GenerationEnvironment.ToString();
        }
    }
}
