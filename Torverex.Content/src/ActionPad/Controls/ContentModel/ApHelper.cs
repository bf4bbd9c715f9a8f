/*
 * Holds conversion helpers for the ActionPad content model: colors to and from HTML strings,
 * gradients to and from a compact "color,percent;" text form, and wrapping a content string into a
 * complete HTML page. The two gradient methods undo each other when every offset is a whole
 * percentage. The class keeps no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApHelper
    {
        /// <summary>
        /// This is a thin wrapper, and the string format is whatever ProPhotoColor.ToHtmlString
        /// produces.
        /// </summary>
        public static string ConvertProPhotoColorToHtmlString(ProPhotoColor proClr)
        {
            return proClr.ToHtmlString();
        }

        /// <summary>
        /// This is the inverse of the method above, and parsing the string is left entirely to the
        /// ProPhotoColor constructor.
        /// </summary>
        public static ProPhotoColor ConvertHtmlStringToProPhotoColor(string hex)
        {
            return new ProPhotoColor(hex);
        }

        /// <summary>
        /// Expects alternating color and percentage tokens. For example, "c1,0;c2,100" splits on
        /// both ';' and ',' into [c1, 0, c2, 100], giving colors c1 and c2 with offsets 0.0 and
        /// 1.0. Empty tokens are dropped, so a trailing ';' does no harm, and an empty input yields
        /// a gradient with no stops.
        /// </summary>
        public static ProPhotoGradient ConvertGradientStringToProPhotoGradient(string gradientStrings)
        {
            var offsetList = new List<float>();
            var colorList = new List<ProPhotoColor>();
            var strings = gradientStrings.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Steps two tokens at a time. An odd token count makes strings[i + 1] run past the end
            // of the array and throw IndexOutOfRangeException.
            for (var i = 0; i < strings.Length; i = i + 2)
            {
                colorList.Add(new ProPhotoColor(strings[i]));
                // Offsets must be whole integers, parsed with the invariant culture: "50" becomes
                // 0.5f, while "50.5" makes Convert.ToInt32 throw a FormatException.
                offsetList.Add(Convert.ToInt32(strings[i + 1], System.Globalization.CultureInfo.InvariantCulture) / 100.0f);
            }

            return new ProPhotoGradient(colorList.ToArray(), offsetList.ToArray());
        }

        /// <summary>
        /// Produces the text form that ConvertGradientStringToProPhotoGradient reads, with one
        /// "color,percent;" pair per stop and a ';' at the end.
        /// </summary>
        public static string ConvertProPhotoGradientToGradientString(ProPhotoGradient proGradient)
        {
            var gradientString = "";

            ProPhotoColor[] colors;
            float[] offsets;
            proGradient.CopyTo(out colors, out offsets);
            // If the copied arrays differ in length, no pairs are written and the empty string is
            // returned.
            if (colors.Length == offsets.Length)
            {
                for (var i = 0; i < colors.Length; i++)
                {
                    // The cast truncates toward zero, so an offset of 0.257 becomes 25 and
                    // fractional percentages are lost on a round trip.
                    gradientString = gradientString + colors[i].ToHtmlString() + ',' + ((int)(offsets[i] * 100.0f)).ToString() + ';';
                }
            }

            return gradientString;
        }

        public static string ConvertContentToHtml(string content)
        {
            const string l = "\r\n";
            var result = @"<!doctype html>" + l;
            result += "<html>" + l;
            result += "   <head>" + l;
            result += @"      <meta name=""viewport"" content=""width=device-width, initial-scale=0.8, maximum-scale=1, minimum-scale=0.08, user-scalable=yes"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/action-pad.css"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/action-pad-frame.css"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/CefSharp.BrowserSubprocess.Core.css"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/color.css"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/action-pad-graphic.css"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/util.css"">" + l;
            result += @"      <link rel=""stylesheet"" type=""text/css"" href=""cef://QUIET/ActionPad/resources/css/jquery.mobile-1.4.5.css"">" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery-3.3.1.min.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.mobile-1.4.5.min.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/CefSharp.BrowserSubprocess.Core.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/ApFrame.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/ApHelper.js""></script>" + l;
            // The content goes through Uri.EscapeUriString before being placed in a double-quoted
            // JavaScript string, so the script receives it in percent-escaped form rather than as
            // raw text.
            result += @"      <script language=""javascript"">setHtmlContentFunc(getActionPadHandlerMethodValue, getActionPadHandlerPropertyValue, setActionPadHandlerPropertyValue, """ + Uri.EscapeUriString(content) + @""");</script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/color-converter.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.mobile.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.easy-label-slider.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jqria.layouts.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/notification.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.easing.1.3.min.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.xdomainajax.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.ui.touch-punch.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jpicker-1.1.6.min.js""></script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/util.js""></script>" + l;
            // Releases the $ alias, which is why the script that follows refers to jQuery by its
            // full name.
            result += @"      <script>$.noConflict();</script>" + l;
            result += @"      <script>" + l;
            // This handler is bound before the jQuery Mobile script loaded below, because
            // mobileinit is raised while that script initializes. The handler turns off hash
            // changes, hash listening, pushState and automatic link binding.
            result += @"         jQuery(document).on(""mobileinit"", function ()" + l;
            result += @"         {" + l;
            result += @"             jQuery.mobile.changePage.defaults.changeHash = false;" + l;
            result += @"             jQuery.mobile.hashListeningEnabled = false;" + l;
            result += @"             jQuery.mobile.pushStateEnabled = false;" + l;
            result += @"             jQuery.mobile.linkBindingEnabled = false;" + l;
            result += @"         });" + l;
            result += @"      </script>" + l;
            result += @"      <script src=""cef://QUIET/ActionPad/resources/js/jquery.mobile-1.4.5.min.js""></script>" + l;
            result += "   </head>" + l;
            result += @"   <body style=""transform: translateZ(0); transform-origin: 0px 0px 0px;"">" + l;
            // Runs after the head scripts and passes the page's own outerHTML to
            // getActionPadHandlerValue, together with 'execute' and 'contentHTML'.
            result += @"      <script language=""javascript"">getActionPadHandlerValue('execute', 'contentHTML', document.documentElement.outerHTML);</script>" + l;
            result += "   </body>" + l;
            result += "</html>" + l;

            return result;
        }
    }
}
