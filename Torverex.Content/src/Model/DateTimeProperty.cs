/*
 * Exposes the shared DateTimePropertyType singleton as a ValueTypePropertyType<DateTime>.
 */
using System;

namespace Torverex.Content.Model
{
    static class DateTimeProperty
    {
        public static readonly ValueTypePropertyType<DateTime> Type = DateTimePropertyType.Instance;
    }
}
