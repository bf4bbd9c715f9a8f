/*
 * Linear lookup helpers over the persisted content model: all objects of one type, one object by
 * ID, and one property of an object by name. Each helper scans its list in order using string or
 * Guid equality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.ShowManagement.Persistence.ContentModel;

namespace SympholightCore.ContentModel
{
    static class PersistentModelExtensions
    {
        /// <summary>
        /// Returns a read-only wrapper over a new list, which is empty when no object has the given
        /// type; a null filter matches objects whose Type is null.
        /// </summary>
        public static ReadOnlyCollection<PersistentContentObject> GetAllObjects(this PersistentContentModel persistentModel, string filter)
        {
            var resultList = new List<PersistentContentObject>();
            for (int i = 0; i < persistentModel.ContentObjects.Count; i++)
            {
                var contentObject = persistentModel.ContentObjects[i];
                if (contentObject.Type == filter)
                {
                    resultList.Add(contentObject);
                }
            }
            return resultList.AsReadOnly();
        }

        /// <summary>
        /// Returns null when no object has the ID; if IDs are duplicated, the earliest object in
        /// the list wins.
        /// </summary>
        public static PersistentContentObject GetObjectByID(this PersistentContentModel persistentModel, Guid objectID)
        {
            for (int i = 0; i < persistentModel.ContentObjects.Count; i++)
            {
                var contentObject = persistentModel.ContentObjects[i];
                if (contentObject.ID == objectID)
                {
                    return contentObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first property with that name, or null when the name is absent; the reader
        /// handles the null case with ?. when it looks up the identifier property.
        /// </summary>
        public static PersistentContentObjectProperty GetPropertyByName(this PersistentContentObject persistentObject, string name)
        {
            for (int i = 0; i < persistentObject.Properties.Count; i++)
            {
                var property = persistentObject.Properties[i];
                if (property.Name == name)
                {
                    return property;
                }
            }
            return null;
        }
    }
}
