using System;

// ReSharper disable once CheckNamespace
namespace Torverex.Base.Utils
{
    // Provides the ability to either copy or match another classes property values.
    // Do not use fields, only properties since property access is a lot more flexible and is not limited by reflection,
    // as opposed to using field access.

    public static class PropertyCopyExtension
    {
        /// <summary>Copies the properties from a parent object.</summary>
        /// <param name="self">The self.</param>
        /// <param name="parent">The parent.</param>
        public static void CopyPropertiesFrom(this Object self, object parent)
        {
            // Check for null objects
            if (self == null || parent == null)
                return;

            // Every parent property is read, so a property without a getter or an indexer makes
            // GetValue throw.
            foreach (var parentProperty in parent.GetType().GetProperties())
            {
                foreach (var childProperty in self.GetType().GetProperties())
                {
                    // Check if correct property, then assign value of parent property to child property value
                    if (parentProperty.Name != childProperty.Name || parentProperty.PropertyType != childProperty.PropertyType)
                        continue;

                    // A child property without a setter makes SetValue throw.
                    childProperty.SetValue(self, parentProperty.GetValue(parent));
                    break;
                }
            }
        }

        /// <summary>
        /// Only child properties with MatchParentAttribute change; the parent property they name
        /// must have the same type.
        /// </summary>
        public static void MatchPropertiesFrom(this Object self, object parent)
        {
            // Check for null objects
            if (self == null || parent == null)
                return;

            // Go through all properties of object we'd like to match
            foreach (var childProperty in self.GetType().GetProperties())
            {
                // Find custom attributes if any of type "MatchParentAttribute"
                var attributes = childProperty.GetCustomAttributes(typeof(MatchParentAttribute), true);

                // Check if we need to search parent property for match
                bool foundMatch = false;
                MatchParentAttribute matchAttr = null;
                foreach (var attr in attributes)
                {
                    // An exact type check, so attributes derived from MatchParentAttribute are
                    // ignored.
                    if (attr.GetType() != typeof(MatchParentAttribute))
                        continue;

                    foundMatch = true;
                    matchAttr = (MatchParentAttribute)attr;
                    break;
                }

                // If so then try to find match by name AND type
                if (foundMatch)
                {
                    var parentProperties = parent.GetType().GetProperties();
                    object parentValue = null;

                    // With no break here, the last matching parent property wins.
                    foreach (var parentProperty in parentProperties)
                    {
                        if (parentProperty.Name != matchAttr.ParentPropertyName || parentProperty.PropertyType != childProperty.PropertyType)
                            continue;

                        parentValue = parentProperty.GetValue(parent);
                    }

                    // Assign matched property value or null if no match found
                    childProperty.SetValue(self, parentValue);
                }
            }
        }
    }
}
