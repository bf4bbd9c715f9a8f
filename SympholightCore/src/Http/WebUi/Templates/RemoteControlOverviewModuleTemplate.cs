using System.Collections.Generic;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// List of the show objects that have methods to call, each linked to its method page.
    /// </summary>
    internal sealed class RemoteControlOverviewModuleTemplate : WebUiTemplateBase
    {
        public RemoteControlOverviewModuleTemplate()
        {
            ObjectInformation = new List<ObjectInfo>();
        }

        public List<ObjectInfo> ObjectInformation { get; }

        public override string TransformText()
        {
            BeginTab("Remote Control Overview");
            Write("<table>\r\n<tr><th>Identifier</th><th>Type</th><th>ID</th><th>Name</th></tr>\r\n");
            foreach (var info in ObjectInformation)
            {
                // The identifier may already hold encoded text such as "&lt;unnamed&gt;".
                string label = info.Link != null ? "<a href=\"" + Html(info.Link) + "\">" + info.Identifier + "</a>" : info.Identifier;
                Write("<tr><td>" + label + "</td><td>" + Html(info.TypeName) + "</td><td><a href=\"" + Html(info.IdLink) + "\">" + Html(info.Id) + "</a></td><td>" + Html(info.Name) + "</td></tr>\r\n");
            }
            Write("</table>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }

        /// <summary>
        /// One listed show object.
        /// </summary>
        public sealed class ObjectInfo
        {
            public ObjectInfo(string identifier, string typeName, string id, string name, string link, string idLink)
            {
                Identifier = identifier;
                TypeName = typeName;
                Id = id;
                Name = name;
                Link = link;
                IdLink = idLink;
            }

            public string Identifier { get; }

            public string TypeName { get; }

            public string Id { get; }

            public string Name { get; }

            public string Link { get; }

            public string IdLink { get; }
        }
    }
}
