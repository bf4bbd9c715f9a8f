/*
 * A persisted property as a name, a text value, and two string lists, Keys and Values.
 */
using System.Collections.Generic;


namespace Torverex.Content.Model
{
    public interface IPersistentContentObjectProperty
    {
        string Name { get; set; }

        string Value { get; set; }

        List<string> Keys { get; set; }

        List<string> Values { get; set; }
    }
}
