namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// State of a toggle button as the panel shows it. The order sets the underlying values, ToggleOff being 0.
    /// </summary>
    public enum ApToggleState
    {
        ToggleOff,
        ToggleOn,
        ToggleOnOffDisable,
        ActiveState,
        InactiveState,
        StateStop
    }
}
