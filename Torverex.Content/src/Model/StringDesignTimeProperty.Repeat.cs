/*
 * Holds a string value for a design-time content object, starting from the descriptor's initial
 * value, with a readable debugger view.
 */
using System.Diagnostics;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class StringDesignTimeProperty : DesignTimeProperty<string>
{
    internal StringDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<string, string> description)
        : base(owner, description, description.InitialValue)
    {
    }

    /// <summary>
    /// Backs the DebuggerDisplay attribute; string.Format renders a null value as empty quotes,
    /// e.g. Value = ''.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Description = '{0}' - Value = '{1}'", this.Description, this.Value);
    }
}
