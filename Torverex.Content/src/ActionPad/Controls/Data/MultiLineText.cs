/*
 * Wraps a string as an immutable value, optionally with design-time and runtime content and a list
 * of allowed content classes. Equality and the hash code depend only on Text and the exact runtime
 * type. Two instances with the same text but different content are therefore equal. Parse and
 * ToString pass the text through unchanged and ignore the format provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
    public class MultiLineText
    {

        #region Constructors
        public MultiLineText(String text)
        {
            Text = text;
        }

        public MultiLineText(String text, DesignTimeContent designtimeContent, RuntimeContent runtimeContent) : this(text)
        {
            DesignTimeContent = designtimeContent;
            RuntimeContent = runtimeContent;
        }

        public MultiLineText(String text, DesignTimeContent designtimeContent, RuntimeContent runtimeContent,
                             List<ContentClass> whitelistContentClass) : this(text, designtimeContent, runtimeContent)
        {
            WhiteListContentClass = whitelistContentClass;
        }
        #endregion

        #region Properties

        public String Text { get; }

        public DesignTimeContent DesignTimeContent { get; }

        public RuntimeContent RuntimeContent { get; }

        public List<ContentClass> WhiteListContentClass { get; }
        #endregion

        #region Methods


        public override int GetHashCode()
        {
            // A null Text hashes to zero, consistent with Equals treating two null texts as equal.
            return Text == null ? 0 : Text.GetHashCode();
        }


        public static MultiLineText Parse(string text, IFormatProvider formatProvider)
        {
            return new MultiLineText(text);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return Text;
        }

        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance even when the text matches.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((MultiLineText)obj);
        }

        protected bool Equals(MultiLineText other)
        {
            // Ordinal, case-sensitive comparison of the texts, in which two nulls count as equal.
            return string.Equals(Text, other.Text);
        }

        #endregion
    }

   
}
