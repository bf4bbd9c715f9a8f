namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Comparison a state action applies between the target's value and its own value; the names
    /// are stored as text in the panel settings.
    /// </summary>
    public enum OperatorModes
    {
        Eq,
        Ne,
        Lt,
        Le,
        Gt,
        Ge
    }
}
