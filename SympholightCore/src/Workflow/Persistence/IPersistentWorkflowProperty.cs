/*
 * Persisted block property holding one text value and its value type, plus lists of keys, values
 * and value types.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public interface IPersistentWorkflowProperty
    {
        string Identifier { get; set; }

        string DisplayName { get; set; }

        string Value { get; set; }

        string ValueType { get; set; }

        List<string> Keys { get; set; }

        List<string> Values { get; set; }

        List<string> ValueTypes { get; set; }
    }
}
