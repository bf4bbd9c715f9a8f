/*
 * Says whether an interchangeable input holds a property or a port.
 */
namespace SympholightCore.Workflow.Model
{
    public enum InterchangeableInputType
    {
        Property,
        Port
    }
}
