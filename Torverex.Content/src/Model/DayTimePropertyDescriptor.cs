/*
 * Describes a DateTime property whose type is always DayTimePropertyTypeProvider.Instance. Callers
 * supply only naming, access, the initial value and an optional description and category, both of
 * which default to null.
 */
using System;
using Torverex.Contracts;

namespace Torverex.Content.Model
{
    public sealed class DayTimePropertyDescriptor : ValueTypePropertyDescriptor<DateTime>
    {
	    public DayTimePropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access,
			DateTime initialValue, string description = null, string category = null)
		    : base(identifier, displayName, DayTimePropertyTypeProvider.Instance,
				initialValue, access, description, category)
	    { }

	    /// <summary>
	    /// The generic base derives the identifier from this name.
	    /// </summary>
	    public DayTimePropertyDescriptor(string name, ContentObjectPropertyAccess access,
			DateTime initialValue, string description = null, string category = null)
		    : base(name, DayTimePropertyTypeProvider.Instance,
				initialValue, access, description, category)
	    { }
    }
}
