/*
 * Copies property values from cloned design-time objects onto the objects they map to, translating
 * object references through the same mapping. UpdateObjectProperties finds the target for a clone,
 * re-finds it by ID in its owner, then runs UpdateProperty for each of the clone's properties.
 * UpdateProperty matches the destination by identifier and assigns the value built by
 * MapPropertyValue. References and reference collections are replaced by their mapped
 * counterparts; all other values are assigned as they are.
 */
namespace Torverex.Content {
    public class DesignTimeContentHelper {
        /// <summary>
        /// mappings and clone must not be null, since Dictionary.TryGetValue throws
        /// ArgumentNullException on a null key; a clone with no entry or a null entry leaves
        /// everything unchanged.
        /// </summary>
        public static void UpdateObjectProperties(
            ref System.Collections.Generic.Dictionary<Torverex.Content.Model.DesignTimeContentObject, Torverex.Content.Model.DesignTimeContentObject> mappings,
            Torverex.Content.Model.DesignTimeContentObject clone
        ) {
            Torverex.Content.Model.DesignTimeContentObject target;
            if (mappings.TryGetValue(clone, out target) && target != null) {
                // Values are written to the object the owner returns for this ID, which may differ
                // from the instance stored in mappings; if the owner no longer has it, nothing is
                // updated.
                target = target.Owner.Find(target.ID);
                if (target == null) {
                    return;
                }
                System.Collections.ObjectModel.ReadOnlyCollection<Torverex.Content.Model.DesignTimeProperty> properties = clone.Properties;
                for (int i = 0; i < properties.Count; i++) {
                    Torverex.Content.DesignTimeContentHelper.UpdateProperty(mappings, properties, i, target);
                }
            }
        }

        private static void UpdateProperty(
            System.Collections.Generic.Dictionary<Torverex.Content.Model.DesignTimeContentObject, Torverex.Content.Model.DesignTimeContentObject> mappings,
            System.Collections.ObjectModel.ReadOnlyCollection<Torverex.Content.Model.DesignTimeProperty> properties,
            int index,
            Torverex.Content.Model.DesignTimeContentObject target) {
            Torverex.Content.Model.DesignTimeProperty source = properties[index];
            // A property the target does not have is skipped without error.
            Torverex.Content.Model.DesignTimeProperty destination = target.FindPropertyByIdentifier(source.Description.Identifier);
            if (destination != null) {
                // Assigns even when the mapped value is null, so a null source or an unmapped
                // reference clears the destination.
                destination.Value = Torverex.Content.DesignTimeContentHelper.MapPropertyValue(mappings, source, destination);
            }
        }

        private static object MapPropertyValue(
            System.Collections.Generic.Dictionary<Torverex.Content.Model.DesignTimeContentObject, Torverex.Content.Model.DesignTimeContentObject> mappings,
            Torverex.Content.Model.DesignTimeProperty source,
            Torverex.Content.Model.DesignTimeProperty destination) {
            // A null source value returns null before its type is looked at.
            object value = source.Value;
            object result = null;
            if (value != null) {
                Torverex.Content.Model.ContentObjectPropertyType type = source.Description.Type;
                // Reference types are checked first; anything else falls through and is assigned
                // as it is.
                if (type is Torverex.Content.Model.ObjectRefPropertyType) {
                    result = Torverex.Content.DesignTimeContentHelper.MapObjectReference(mappings, value);
                } else if (type is Torverex.Content.Model.ObjectRefCollectionPropertyType) {
                    result = Torverex.Content.DesignTimeContentHelper.MapObjectCollection(mappings, value);
                } else {
                    result = value;
                }
            }
            return result;
        }

        private static object MapObjectCollection(
            System.Collections.Generic.Dictionary<Torverex.Content.Model.DesignTimeContentObject, Torverex.Content.Model.DesignTimeContentObject> mappings,
            object value) {
            // Throws InvalidCastException if the value is not a collection of design-time objects.
            System.Collections.ObjectModel.ReadOnlyCollection<Torverex.Content.Model.DesignTimeContentObject> elements =
                ((Torverex.Content.Model.CollectionPropertyValue<Torverex.Content.Model.DesignTimeContentObject>)value).Elements;
            Torverex.Content.Model.DesignTimeContentObject[] mapped = new Torverex.Content.Model.DesignTimeContentObject[elements.Count];
            for (int i = 0; i < elements.Count; i++) {
                Torverex.Content.Model.DesignTimeContentObject element = elements[i];
                // Null or unmapped elements stay as null slots, keeping length and order: elements
                // [a, null, c] with only a mapped to a2 give [a2, null, null].
                Torverex.Content.Model.DesignTimeContentObject mappedElement = null;
                if (element != null) {
                    mappings.TryGetValue(element, out mappedElement);
                }
                mapped[i] = mappedElement;
            }
            return new Torverex.Content.Model.CollectionPropertyValue<Torverex.Content.Model.DesignTimeContentObject>(mapped);
        }

        private static object MapObjectReference(
            System.Collections.Generic.Dictionary<Torverex.Content.Model.DesignTimeContentObject, Torverex.Content.Model.DesignTimeContentObject> mappings,
            object value) {
            Torverex.Content.Model.DesignTimeContentObject mapped;
            // An unmapped reference yields null rather than the original, so the copy never points
            // back into the source set.
            if (mappings.TryGetValue((Torverex.Content.Model.DesignTimeContentObject)value, out mapped)) {
                return mapped;
            }
            return null;
        }

        public DesignTimeContentHelper() {
        }
    }
}
