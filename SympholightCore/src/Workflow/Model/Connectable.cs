/*
 * Yes/No as an enum; No is 0 and therefore the default.
 */
namespace SympholightCore.Workflow.Model
{
    public enum Connectable
    {
        No,
        Yes
    }
}
