/*
 * A named port attribute with an integer ID, whose value is exposed both as an object and as text,
 * and which can be cloned.
 */
namespace SympholightCore.Workflow.Model
{
    using System;

    public interface IPortAttribute
    {
        event EventHandler<EventArgs> AttributeChanged;
        string Name { get; }
        int ID { get; }
        object Value { get; set; }
        string ValueText { get; set; }

        IPortAttribute Clone();
    }
}
