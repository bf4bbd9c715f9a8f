/*
 * Makes the internal singleton property type public so that descriptors can reach it.
 */
using System;
using Torverex.Content.Model;
using A;
namespace Torverex.Content.ActionPad.Controls
{
    public static class StateActionObjectProperty
    {
        public static readonly ValueTypePropertyType<StateActionObject> Type = StateActionObjectPropertyType.Instance;
        
    }
}
