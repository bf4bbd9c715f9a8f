/*
 * Exposes the shared DayTimePropertyType singleton as a ValueTypePropertyType<DateTime>.
 */
using System;

namespace Torverex.Content.Model
{
    static class DayTimeProperty
    {
        public static readonly ValueTypePropertyType<DateTime> Type = DayTimePropertyType.Instance;
    }
}
