using System;
using Torverex.Contracts.Internal;

namespace Torverex.Base.Protection;

/// <summary>
///     Default platform used when no hardware protection is present.
/// </summary>
internal sealed class DefaultPlatform : IInstanceSelectedEventSource
{
    /// <inheritdoc />
    public event EventHandler InstanceSelected = delegate { };

    /// <inheritdoc />
    public bool CanTriggerEvents
    {
        // Always false, so callers know this platform never raises InstanceSelected and should not
        // wait on a button press.
        get { return false; }
    }

    /// <summary>
    /// Nothing in this class calls this; the event is initialised with an empty delegate so raising
    /// it never hits null.
    /// </summary>
    private void OnInstanceSelected()
    {
        this.InstanceSelected(this, EventArgs.Empty);
    }
}
