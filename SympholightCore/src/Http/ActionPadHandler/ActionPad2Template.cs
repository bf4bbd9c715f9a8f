/*
 * Turns the ActionPad content instances held by a RuntimeContent into a complete HTML page. Build
 * must run before WriteToHtml: it stores one instance's HTML in _content and fills _mapMetaInfo
 * with device and tab lists. WriteToHtml then reads both, writing the map as named meta tags in
 * the head and the escaped content into the body's data-options attribute. The stylesheet and
 * script references are fixed strings. Each call to Build replaces both pieces of state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;

namespace SympholightCore.Http.ActionPadHandler
{
    internal sealed class ActionPad2Template
    {
        #region Fields

        private const string NewLine = "\r\n";
        private string _content = "";
        private readonly Dictionary<string, string> _mapMetaInfo = new Dictionary<string, string>();
        private readonly RuntimeContent _runtimeContent;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPad2Template"/> class based on the specified dynamic content.
        /// </summary>
        /// <param name="runtimeContent">The runtime content providing the ActionPad data.</param>
        public ActionPad2Template(RuntimeContent runtimeContent)
	    {
            _runtimeContent = runtimeContent;
	    }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds ActionPad data based on default data or downloaded data without default.
        /// </summary>
        /// <param name="index">The index of data to build when not using default data.</param>
        /// <param name="useDefault">Flag to indicate whether to build just the default data or not.</param>
        public void Build(bool useDefault, int index)
        {
            BuildContent(useDefault, index);
            BuildCustomMetaInfo();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With useDefault set, the first instance whose Type equals ApContent.Type and whose
        /// active property is set wins. Otherwise the instance at index is taken. If nothing
        /// matches, _content stays empty and the page gets an empty data-options attribute.
        /// </summary>
        private void BuildContent(bool useDefault, int index)
        {
            // The reset keeps HTML from an earlier Build from surviving when this call finds no
            // match.
            _content = "";
            if (useDefault)
            {
                foreach (var content in _runtimeContent.GetAllInstances(ApContent.Class))
                {
                    if (content.Type == ApContent.Type && content.GetPropertyValue(ApContent.PropertyActive))
                    {
                        _content = content.GetPropertyValue(ApContent.PropertyHtml);
                        // Later active instances are ignored once one is found.
                        break;
                    }
                }
            }
            else
            {
                var instances = _runtimeContent.GetAllInstances(ApContent.Class);
                // With 3 instances, an index of -1 or 3 fails this check and leaves _content empty
                // instead of throwing.
                if (index >= 0 && index < instances.Count)
                {
                    _content = instances[index].GetPropertyValue(ApContent.PropertyHtml);
                }
            }
        }

        private void BuildCustomMetaInfo()
        {
            // Clearing matters when a later build has fewer instances. Without it, tabs_N keys
            // from the earlier, larger build would still be written as meta tags.
            _mapMetaInfo.Clear();
            _mapMetaInfo["devices"] = GetDeviceNames();
            var instances = _runtimeContent.GetAllInstances(ApContent.Class);
            for (var i = 0; i < instances.Count; i++)
            {
                // The key's number is the same i that GetDeviceNames appends after '|'. So tabs_1
                // holds the tabs of the device listed as "|1".
                _mapMetaInfo[$"tabs_{i}"] = GetTabNames(instances[i].GetPropertyValue(ApContent.PropertyItems));
            }
            _mapMetaInfo["version"] = $"{Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private string GetDeviceNames()
        {
            var instances = _runtimeContent.GetAllInstances(ApContent.Class);
            // The format is a count followed by "name|index;" entries. For example, two instances
            // named "Hall A" and "Stage" give "2;Hall%20A|0;Stage|1;".
            var deviceNames = $"{instances.Count};";
            for (var i = 0; i < instances.Count; i++)
            {
                // EscapeDataString also encodes '|' and ';' inside a display name, so names cannot
                // break the separators.
                deviceNames += $"{Uri.EscapeDataString(instances[i].GetPropertyValue(BaseContentClass.PropertyDisplayName))}|{i};";
            }
            return deviceNames;
        }

        private string GetTabNames(IList<RuntimeContentObject> items)
        {
            // Uses the same count-prefixed layout as the device list, but each entry is
            // "text|id;". One tab with text "Main" and id "t1" gives "1;Main|t1;".
            var tabNames = $"{items.Count};";
            for (var i = 0; i < items.Count; i++)
            {
                tabNames += $"{Uri.EscapeDataString(items[i].GetPropertyValue(ApTab.PropertyText))}|" +
                           $"{Uri.EscapeDataString(items[i].GetPropertyValue(ApBasic.PropertyId))};";
            }
            return tabNames;
        }

        private string GenerateHead()
        {
            return "<head>" + NewLine +
                   GenerateMeta() +
                   GenerateLink() +
                   GenerateScript() +
                   "</head>" + NewLine;
        }

        private string GenerateMeta()
        {
            var meta =
                "<meta charset=\"UTF-8\">" + NewLine +
                "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=10\">" + NewLine +
                "<meta http-equiv=\"cache-control\" content=\"max-age=0\">" + NewLine +
                "<meta http-equiv=\"cache-control\" content=\"no-cache\">" + NewLine +
                "<meta http-equiv=\"expires\" content=\"0\">" + NewLine +
                "<meta http-equiv=\"expires\" content=\"Tue, 01 Jan 1980 1:00:00 GMT\">" + NewLine +
                "<meta http-equiv=\"pragma\" content=\"no-cache\">" + NewLine;
            foreach (var pair in _mapMetaInfo)
            {
                // Values are not HTML-escaped here. Every value written is a count, separators,
                // EscapeDataString output or the assembly version, and none of these contains a
                // double quote that would close the content attribute.
                meta += $"<meta name=\"{pair.Key}\" content=\"{pair.Value}\">{NewLine}";
            }
            return meta;
        }

        private string GenerateLink()
        {
            // The empty "data:," icon gives the page a favicon without an extra request to the
            // server.
            return "<link rel=\"stylesheet\" type=\"text/css\" href=\"css/uidarkness/jqueryui1.10.3.custom.min.css\">" + NewLine +
                   "<link rel=\"stylesheet\" type=\"text/css\" href=\"css/layoutdefaultlatestmin.css\">" + NewLine +
                   "<link rel=\"stylesheet\" type=\"text/css\" href=\"css/spectrummin.css\">" + NewLine +
                   "<link rel=\"stylesheet\" type=\"text/css\" href=\"css/mainmin.css\">" + NewLine +
                   "<link rel=\"icon\" href=\"data:,\">" + NewLine;
        }

        private string GenerateScript()
        {
            return "<script type =\"text/javascript\" src=\"js/jquery1.9.1.min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/jqueryui1.10.3.custom.min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/jquery.layoutlatest.min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/jquery.ui.touch-punch.min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/jquery.dotdotdotmin.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/isMobile.min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/big.min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/sjcl.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/spectrummin.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/utilitiesmin.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/actionpad2min.js\"></script>" + NewLine +
                   "<script type=\"text/javascript\" src=\"js/actionpad2systemmin.js\"></script>" + NewLine;
        }

        private string GenerateBody()
        {
            // EscapeUriString percent-encodes quotes, angle brackets and spaces in the stored
            // HTML. This lets it sit inside the double-quoted attribute, and readers of
            // data-options receive the encoded form.
            return "<body data-options=\"" + Uri.EscapeUriString(_content) + "\">" + NewLine +
                   "<div class=\"ui-layout-center\">" + NewLine +
                   "<ul>" + NewLine +
                   "</ul>" + NewLine +
                   "<div class=\"ui-layout-content\">" + NewLine +
                   "</div>" +
                   "</div>" +
                   "</body>" + NewLine;
        }

        /// <summary>
        /// This reads whatever the last Build left behind. Called before any Build, the page has an
        /// empty data-options attribute and none of the device, tab or version meta tags.
        /// </summary>
        public string WriteToHtml()
        {
            return "<!DOCTYPE html>" + NewLine +
                   "<html>" + NewLine +
                   GenerateHead() + GenerateBody() +
                   "</html>" + NewLine;
        }


        #endregion
    }
}
