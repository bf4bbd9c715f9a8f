/*
 * Describes a StateActionObject property and always passes the shared
 * StateActionObjectProperty.Type to its base. One constructor takes a separate identifier and
 * display name, the other takes a single name. The initial value defaults to null, and design-time
 * loading falls back to it.
 */
using System;
using Torverex.Content.Model;


namespace Torverex.Content.ActionPad.Controls
{
    public sealed class StateActionObjectPropertyDescriptor : ValueTypePropertyDescriptor<StateActionObject>
    {
        public StateActionObjectPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, StateActionObject initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, StateActionObjectProperty.Type, initialValue, access, description, category)
        { }

        public StateActionObjectPropertyDescriptor(string name, ContentObjectPropertyAccess access, StateActionObject initialValue = null, string description = null, string category = null)
            : base(name, StateActionObjectProperty.Type, initialValue, access, description, category)
        { }

    }
}
