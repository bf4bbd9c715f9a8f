/*
 * Converts the design-time content into a persisted content model of version 7, the same version
 * the reader accepts. It first runs the content's cleanup, through the synchronization target when
 * one was given. It then turns every element into a persisted object carrying its ID, its type
 * identifier and one named entry per property. If any property fails to save, the whole result is
 * null.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using SympholightCore.ShowManagement.Persistence.ContentModel;

namespace SympholightCore.ContentModel
{
    public sealed class PersistentModelWriter : IPersistentModelWriter
    {
        public const int PersistentModelVersion = 7;

        private readonly DesignTimeContent _parent;
        /// <summary>
        /// Optional; when null, the cleanup runs directly on the calling thread.
        /// </summary>
        private readonly ISynchronizationTarget _synchronizationTarget;

        public PersistentModelWriter(DesignTimeContent parent, ISynchronizationTarget synchronizationTarget = null)
        {
            _parent = parent;
            _synchronizationTarget = synchronizationTarget;
        }

        #region IPersistentModelWriter Implementation
        public Type GetEditableModelType()
        {
            return typeof(DesignTimeContent);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentContentModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        /// <summary>
        /// Returns null rather than a partial model as soon as one element cannot be converted; by
        /// then the cleanup has already run.
        /// </summary>
        public IPersistentModel SaveToPersistentModel()
        {
            if (_synchronizationTarget != null)
            {
                // SMPFW-366 : we need to cleanup synchronized with all model changes
                _synchronizationTarget.ExecuteSynchronized(() => _parent.Cleanup());
            }
            else
            {
                _parent.Cleanup();
            }

            var contentObjectsList = new List<PersistentContentObject>();
            // Only the cleanup goes through the synchronization target; enumerating Elements here
            // does not.
            foreach(var contentObject in _parent.Elements)
            {
                var persistentContentObject = GetPersistentObject(contentObject);
                if (persistentContentObject == null)
                {
                    return null;
                }
                contentObjectsList.Add(persistentContentObject);
            }

            return new PersistentContentModel()
            {
                Version = PersistentModelVersion,
                ContentObjects = contentObjectsList
            };
        }

        /// <summary>
        /// Static, so single objects can be converted without a writer. The Type string written
        /// here is what the reader matches against supported type identifiers, and each property
        /// Name is what the reader passes to FindPropertyByIdentifier.
        /// </summary>
        public static PersistentContentObject GetPersistentObject(DesignTimeContentObject contentObject)
        {
            var persistentContentObject = new PersistentContentObject()
            {
                ID = contentObject.ID,
                Type = contentObject.Type.Identifier,
                Properties = new List<PersistentContentObjectProperty>(),
            };

            foreach (var property in contentObject.Properties)
            {
                var persistentProperty = new PersistentContentObjectProperty()
                {
                    Name = property.Description.Identifier
                };

                if (!property.SavePersistentValue(persistentProperty))
                {
                    // error handling is done in the sub-method
                    // => quit the save process
                    return null;
                }

                persistentContentObject.Properties.Add(persistentProperty);
            }

            return persistentContentObject;
        }

        #endregion
    }
}
