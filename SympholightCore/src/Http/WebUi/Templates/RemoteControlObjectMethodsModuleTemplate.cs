using System;
using System.Collections.Generic;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// The callable methods of one show object, each as a form that calls it with its arguments.
    /// </summary>
    internal sealed class RemoteControlObjectMethodsModuleTemplate : WebUiTemplateBase
    {
        public RemoteControlObjectMethodsModuleTemplate(string failureMessage, string successMessage)
        {
            FailureMessage = failureMessage;
            SuccessMessage = successMessage;
            ObjectMethodInformation = new List<ObjectMethodInfo>();
        }

        /// <summary>
        /// Message of a failed call; it may hold HTML that the module encoded already.
        /// </summary>
        public string FailureMessage { get; }

        /// <summary>
        /// Message of a successful call; it may hold HTML that the module encoded already.
        /// </summary>
        public string SuccessMessage { get; }

        public List<ObjectMethodInfo> ObjectMethodInformation { get; }

        public override string TransformText()
        {
            BeginTab("Methods");
            if (!string.IsNullOrEmpty(FailureMessage))
                Write("<p class=\"Error\">" + FailureMessage + "</p>\r\n");
            if (!string.IsNullOrEmpty(SuccessMessage))
                Write("<p class=\"Success\">" + SuccessMessage + "</p>\r\n");
            foreach (var method in ObjectMethodInformation)
            {
                Write("<form method=\"get\" action=\"" + Html(method.Link) + "\">\r\n<h3>" + Html(method.Name) + "</h3>\r\n<p>" + Html(method.Description) + "</p>\r\n<table>\r\n");
                foreach (var parameter in method.Parameters)
                {
                    Write("<tr><th>" + Html(parameter.Item1) + "</th><td><input type=\"text\" name=\"" + Html(parameter.Item1) + "\" value=\"" + Html(parameter.Item2) +
                          "\"></td><td>" + Html(parameter.Item3) + "</td></tr>\r\n");
                }
                Write("</table>\r\n<input type=\"submit\" value=\"Call\">\r\n</form>\r\n");
            }
            EndTab();
            return GenerationEnvironment.ToString();
        }

        /// <summary>
        /// One callable method with its arguments (name, value, description).
        /// </summary>
        public sealed class ObjectMethodInfo
        {
            public ObjectMethodInfo(string name, string description, string link)
            {
                Name = name;
                Description = description;
                Link = link;
                Parameters = new List<Tuple<string, string, string>>();
            }

            public string Name { get; }

            public string Description { get; }

            public string Link { get; }

            public List<Tuple<string, string, string>> Parameters { get; }
        }
    }
}
