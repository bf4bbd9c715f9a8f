using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Base of the page templates of the web interface: collects the written text with the
    /// current indent, in the manner of preprocessed text templates.
    /// </summary>
    internal abstract class WebUiTemplateBase
    {
        private StringBuilder _generationEnvironment;
        private readonly List<int> _indentLengths = new List<int>();
        private string _currentIndent = string.Empty;
        private bool _endsWithNewline = true;
        private readonly ToStringInstanceHelper _toStringHelper = new ToStringInstanceHelper();

        /// <summary>
        /// The text written so far.
        /// </summary>
        protected StringBuilder GenerationEnvironment
        {
            get { return _generationEnvironment ?? (_generationEnvironment = new StringBuilder()); }
            set { _generationEnvironment = value; }
        }

        /// <summary>
        /// The indent put in front of each written line.
        /// </summary>
        public string CurrentIndent
        {
            get { return _currentIndent; }
        }

        /// <summary>
        /// Converts values to text in the invariant culture.
        /// </summary>
        public ToStringInstanceHelper ToStringHelper
        {
            get { return _toStringHelper; }
        }

        /// <summary>
        /// Builds the text of the template; the base gives the text written so far.
        /// </summary>
        public virtual string TransformText()
        {
            return GenerationEnvironment.ToString();
        }

        /// <summary>
        /// Writes text, indenting each new line.
        /// </summary>
        public void Write(string textToAppend)
        {
            if (string.IsNullOrEmpty(textToAppend))
                return;

            if (GenerationEnvironment.Length == 0 || _endsWithNewline)
            {
                GenerationEnvironment.Append(_currentIndent);
                _endsWithNewline = false;
            }
            if (textToAppend.EndsWith(Environment.NewLine, StringComparison.CurrentCulture))
            {
                _endsWithNewline = true;
            }
            if (_currentIndent.Length == 0)
            {
                GenerationEnvironment.Append(textToAppend);
                return;
            }
            textToAppend = textToAppend.Replace(Environment.NewLine, Environment.NewLine + _currentIndent);
            if (_endsWithNewline)
            {
                GenerationEnvironment.Append(textToAppend, 0, textToAppend.Length - _currentIndent.Length);
            }
            else
            {
                GenerationEnvironment.Append(textToAppend);
            }
        }

        /// <summary>
        /// Writes a line of text.
        /// </summary>
        public void WriteLine(string textToAppend)
        {
            Write(textToAppend);
            GenerationEnvironment.AppendLine();
            _endsWithNewline = true;
        }

        /// <summary>
        /// Adds to the indent.
        /// </summary>
        public void PushIndent(string indent)
        {
            if (indent == null)
                throw new ArgumentNullException("indent");

            _currentIndent = _currentIndent + indent;
            _indentLengths.Add(indent.Length);
        }

        /// <summary>
        /// Removes the last added indent.
        /// </summary>
        public string PopIndent()
        {
            string returnValue = string.Empty;
            if (_indentLengths.Count > 0)
            {
                int indentLength = _indentLengths[_indentLengths.Count - 1];
                _indentLengths.RemoveAt(_indentLengths.Count - 1);
                if (indentLength > 0)
                {
                    returnValue = _currentIndent.Substring(_currentIndent.Length - indentLength);
                    _currentIndent = _currentIndent.Remove(_currentIndent.Length - indentLength);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Removes every indent.
        /// </summary>
        public void ClearIndent()
        {
            _indentLengths.Clear();
            _currentIndent = string.Empty;
        }

        /// <summary>
        /// HTML-encodes a value for the page.
        /// </summary>
        protected static string Html(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }

        /// <summary>
        /// Writes one row of a two-column table with an encoded value.
        /// </summary>
        protected void WriteRow(string name, object value)
        {
            Write("<tr><th>" + Html(name) + "</th><td>" + Html(value) + "</td></tr>" + Environment.NewLine);
        }

        /// <summary>
        /// Writes a text input of a form.
        /// </summary>
        protected void WriteInput(string label, string name, object value, string type = "text")
        {
            Write("<tr><th><label for=\"" + Html(name) + "\">" + Html(label) + "</label></th><td><input type=\"" + type + "\" id=\"" + Html(name) +
                  "\" name=\"" + Html(name) + "\" value=\"" + Html(value) + "\"></td></tr>" + Environment.NewLine);
        }

        /// <summary>
        /// Writes a check box of a form.
        /// </summary>
        protected void WriteCheckBox(string label, string name, bool isChecked)
        {
            Write("<tr><th><label for=\"" + Html(name) + "\">" + Html(label) + "</label></th><td><input type=\"checkbox\" id=\"" + Html(name) +
                  "\" name=\"" + Html(name) + "\"" + (isChecked ? " checked" : string.Empty) + "></td></tr>" + Environment.NewLine);
        }

        /// <summary>
        /// Writes the error, information and success messages that are set.
        /// </summary>
        protected void WriteMessages(string errorMessage, string infoMessage, string successMessage)
        {
            if (!string.IsNullOrEmpty(errorMessage))
                Write("<p class=\"Error\">" + Html(errorMessage) + "</p>" + Environment.NewLine);
            if (!string.IsNullOrEmpty(infoMessage))
                Write("<p class=\"Info\">" + Html(infoMessage) + "</p>" + Environment.NewLine);
            if (!string.IsNullOrEmpty(successMessage))
                Write("<p class=\"Success\">" + Html(successMessage) + "</p>" + Environment.NewLine);
        }

        /// <summary>
        /// Opens a titled block and a form posting to the current page that names itself by its
        /// settingsId.
        /// </summary>
        protected void BeginForm(string title, string settingsId, bool isMultipart = false, string action = null)
        {
            Write("<div class=\"tab\">" + Environment.NewLine + "<h2>" + Html(title) + "</h2>" + Environment.NewLine);
            Write("<form method=\"post\"" + (action != null ? " action=\"" + Html(action) + "\"" : string.Empty) + (isMultipart ? " enctype=\"multipart/form-data\"" : string.Empty) + ">" + Environment.NewLine);
            if (settingsId != null)
                Write("<input type=\"hidden\" name=\"settingsId\" value=\"" + Html(settingsId) + "\">" + Environment.NewLine);
            Write("<table>" + Environment.NewLine);
        }

        /// <summary>
        /// Closes the form opened by <see cref="BeginForm"/> with a submit button.
        /// </summary>
        protected void EndForm(string submitLabel = "Apply", string submitName = null)
        {
            Write("</table>" + Environment.NewLine + "<input type=\"submit\"" + (submitName != null ? " name=\"" + Html(submitName) + "\"" : string.Empty) +
                  " value=\"" + Html(submitLabel) + "\">" + Environment.NewLine + "</form>" + Environment.NewLine + "</div>" + Environment.NewLine);
        }

        /// <summary>
        /// Opens a titled block.
        /// </summary>
        protected void BeginTab(string title)
        {
            Write("<div class=\"tab\">" + Environment.NewLine + "<h2>" + Html(title) + "</h2>" + Environment.NewLine);
        }

        /// <summary>
        /// Closes a titled block.
        /// </summary>
        protected void EndTab()
        {
            Write("</div>" + Environment.NewLine);
        }

        /// <summary>
        /// Converts values to text in the invariant culture.
        /// </summary>
        public class ToStringInstanceHelper
        {
            private IFormatProvider _formatProvider = CultureInfo.InvariantCulture;

            public IFormatProvider FormatProvider
            {
                get { return _formatProvider; }
                set { if (value != null) _formatProvider = value; }
            }

            public string ToStringWithCulture(object objectToConvert)
            {
                if (objectToConvert == null)
                    return string.Empty;

                var convertible = objectToConvert as IConvertible;
                if (convertible != null)
                    return convertible.ToString(_formatProvider);

                var formattable = objectToConvert as IFormattable;
                if (formattable != null)
                    return formattable.ToString(null, _formatProvider);

                return objectToConvert.ToString();
            }
        }
    }
}
