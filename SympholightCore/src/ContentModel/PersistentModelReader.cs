/*
 * Rebuilds design-time content objects from a persisted content model of version 7. Each persisted
 * object is matched to a supported type by identifier, created with its saved ID and filled
 * property by property. Properties whose values link to objects not yet read are queued and
 * resolved in one pass after every object exists, so the order of objects in the data does not
 * matter for those links. Obsolete types and properties are skipped silently. Unknown types,
 * incomplete objects and values that fail to load are logged as failures, while the overall load
 * carries on.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.ContentModel;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Base.Data;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.ContentModel;

namespace SympholightCore.ContentModel
{
    public sealed class PersistentModelReader : IPersistentModelReader
    {
        /// <summary>
        /// Only the LoadFromPersistentModel(IPersistentModel) overload checks this; models stored
        /// with any other version are refused there.
        /// </summary>
        public const int PersistentModelVersion = 7;

        // obsolete objecttypes
        private static readonly string[] _obsoleteContentObjectTypes = new[]
        {
            "RDMController", "RDMPort", "GuiEditor",
            "AstronomicTrigger", "TimeTrigger", "PeriodicTrigger", "NamedEventOccurred", "ShowInitializedTrigger",
            "AnalogsValueChangedTrigger", "DigitalSlotValueChangedTrigger", "PacketReceived", "SequenceCueChanged",
            "SequenceStarted", "SequenceStopped", "SequencePaused", "SequenceResumed", "SequenceCompleted",
            "SequenceTriggerPointReached", "DryContactChangedTrigger", "StreamReceived",
            "SystemDeviceRelatedObject", "AnalogIoDevice", "DaliDevice", "DigitalInputDevice", "DmxDevice",
            "EBusEndpointDevice", "EBusMasterDevice", "LceDevice", "RelayDevice", "SerialDevice", "PacketDataSink", "PacketDataSource",
            "RgbwGradientEffect"
        };

        // obsolete properties
        private static readonly string[] _obsoleteContentObjectProperties = new[]
        {
            "HoverBackgroundImage", "HoverButtonText", "HoverBackgroundColor",
            "HoverImageHorizontalAlignment", "HoverImageVerticalAlignment",
            "HoverImageArrangement", "HoverTextColor"
        };

        /// <summary>
        /// The content that new objects are created in; it is also searched for existing objects
        /// and supplies the unique-name registry.
        /// </summary>
        private readonly DesignTimeContent _parent;
        /// <summary>
        /// Enumerated for each persisted object to find the type whose Identifier equals the
        /// persisted Type string.
        /// </summary>
        private readonly IEnumerable<ContentObjectType> _supportedTypes;

        /// <summary>
        /// Filled by ReadContentObject and emptied by ResolvePendingProperties. A caller that uses
        /// ReadContentObject directly must call ResolvePendingProperties afterwards to get those
        /// links resolved.
        /// </summary>
        private readonly List<DesignTimeProperty> _pendingProperties = new List<DesignTimeProperty>();

        public PersistentModelReader(DesignTimeContent parent, IEnumerable<ContentObjectType> supportedTypes)
        {
            _parent = parent;
            _supportedTypes = supportedTypes;
        }

        #region IPersistentModelReader Implementation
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

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            // A different model class or version returns false before any object is created; for
            // example, a version 6 model is refused here.
            if (!(persistentModel is PersistentContentModel) || (persistentModel.Version != PersistentModelVersion))
            {
                return false;
            }
            List<DesignTimeContentObject> newObjects;
            return LoadFromPersistentModel((PersistentContentModel)persistentModel, out newObjects);
        }

        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            // The persistent content model is read in all the time, so an update is superfluous ...
            return false;
        }
        #endregion

        public bool LoadFromPersistentModel(PersistentContentModel persistentModel, out List<DesignTimeContentObject> newObjects)
        {
            return LoadFromPersistentModel(persistentModel, out newObjects, false);
        }

        /// <summary>
        /// allowExistingObjects lets objects already in the content be reused by ID instead of
        /// created again. newObjects collects every non-null result, including reused objects and
        /// objects whose property loading failed after creation. A failed object is logged to both
        /// logs and the loop moves on.
        /// </summary>
        public bool LoadFromPersistentModel(PersistentContentModel persistentModel, out List<DesignTimeContentObject> newObjects, bool allowExistingObjects)
        {
            newObjects = new List<DesignTimeContentObject>();
            // Discards links left over from an earlier ReadContentObject call whose pending
            // properties were never resolved.
            _pendingProperties.Clear();

            if (persistentModel.ContentObjects != null)
            {
                foreach (var persistentObject in persistentModel.ContentObjects)
                {
                    DesignTimeContentObject newObject;
                    if (!ReadContentObject(persistentObject, out newObject, allowExistingObjects))
                    {
                        ShowFileManager.Log.ErrorFormat("Unable to read content object of type {0} with ID {1}.",
                                             persistentObject.Type, persistentObject.ID);

                        ShowFileManager.NotifyLog.WarnFormat("Unable to read content object of type {0} with ID {1}. The project might be corrupted!",
                                             persistentObject.Type, persistentObject.ID);

                    }

                    if (newObject != null)
                    {
                        newObjects.Add(newObject);
                    }
                }
            }
            // Runs once all objects exist so that each queued property can find its target. The
            // method returns true even when some objects failed.
            ResolvePendingProperties();
            return true;
        }

        public void ResolvePendingProperties()
        {
            for (int i = 0; i < _pendingProperties.Count; i++)
            {
                _pendingProperties[i].ResolveValueString();
            }

            // Emptied so that a later resolve does not process the same properties again.
            _pendingProperties.Clear();
        }

        public bool ReadContentObject(PersistentContentObject persistentContentObject, out DesignTimeContentObject newObject)
        {
            return ReadContentObject(persistentContentObject, out newObject, false);
        }

        /// <summary>
        /// Returns true for a created or reused object, and also for a skipped obsolete type, in
        /// which case newObject stays null. False means a logged failure.
        /// </summary>
        public bool ReadContentObject(PersistentContentObject persistentContentObject, out DesignTimeContentObject newObject, bool allowExistingObjects)
        {
            newObject = null;

            if (allowExistingObjects)
            {
                newObject = _parent.Find(persistentContentObject.ID);
                // A reused object gains one more reference, and none of its properties are
                // reloaded from the persisted data.
                newObject?.AddReference();
            }

            if (newObject == null)
            {
                // An object without a type, or with the empty Guid as its ID, counts as incomplete
                // and fails.
                if (persistentContentObject.Type != null && !persistentContentObject.ID.Equals(Guid.Empty))
                {
                    ContentObjectType objectType = null;

                    foreach (var type in _supportedTypes)
                    {
                        if (type.Identifier == persistentContentObject.Type)
                        {
                            objectType = type;
                            break;
                        }
                    }

                    if (objectType != null)
                    {
                        UniqueNameComponent uniqueNameComponent = _parent.UniqueNameComponent;

                        // The identifier is read from the raw persisted properties because the
                        // design-time object has not been created yet.
                        string identifier = persistentContentObject.GetPropertyByName(BaseContentClass.PropertyIdentifier.Identifier)?.Value;

                        //Register Ap*-classes immediately in UniqueNameComponent, because references (e.g. to MediaImages) have to be resolved
                        if (persistentContentObject.Type.Equals(ApButton.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApColorPicker.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApColorPickerWheel.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApIFrame.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApImage.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApLabel.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApToggleButton.Type.Identifier) ||
                            persistentContentObject.Type.Equals(ApSlider.Type.Identifier))
                        {
                            // Empty or missing identifiers are not registered; present ones are
                            // registered without the uniqueness check, so the saved name is kept
                            // as it is.
                            if (!string.IsNullOrEmpty(identifier))
                            {
                                uniqueNameComponent.RegisterNameWithoutCheck(identifier);
                            }
                        }
                        

                        // Keeps the persisted ID rather than generating a new one.
                        newObject = _parent.CreateObject(objectType, persistentContentObject.ID);
                        if (persistentContentObject.Properties != null)
                        {
                            foreach (var persistentProperty in persistentContentObject.Properties)
                            {
                                var property = newObject.FindPropertyByIdentifier(persistentProperty.Name);

                                if (property != null)
                                {
                                    bool hasUnresolvedLinks;
                                    // A value that cannot be restored ends this object at once, so
                                    // later properties are not read. The object that was already
                                    // created is still handed back through newObject.
                                    if (!property.LoadPersistentValue(persistentProperty, out hasUnresolvedLinks))
                                    {
                                        ShowFileManager.Log.ErrorFormat("The value '{0}' of property {1} of content object type {2} could not be restored.",
                                                             persistentProperty.Value, persistentProperty.Name, persistentContentObject.Type);
                                        return false;
                                    }

                                    // The value refers to something not yet created, so resolution
                                    // is deferred to ResolvePendingProperties.
                                    if (hasUnresolvedLinks)
                                    {
                                        _pendingProperties.Add(property);
                                    }
                                }
                                else
                                {
                                    // the following obsolete properties are silently ignored
                                    var ignoreProperty = false;
                                    // Unknown property names are dropped either way; only names
                                    // outside the obsolete list produce a warning.
                                    for (int i = 0; i < _obsoleteContentObjectProperties.Length; i++)
                                    {
                                        if (_obsoleteContentObjectProperties[i] == persistentProperty.Name)
                                        {
                                            ignoreProperty = true;
                                            break;
                                        }
                                    }

                                    if (!ignoreProperty)
                                        ShowFileManager.Log.WarnFormat("Ignoring property {0} of content object type {1}", persistentProperty.Name, persistentContentObject.Type);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An unsupported type that appears in the obsolete list returns true with
                        // no object, so the load raises no error for it.
                        for (int i = 0; i < _obsoleteContentObjectTypes.Length; i++)
                        {
                            if (_obsoleteContentObjectTypes[i] == persistentContentObject.Type)
                            {
                                return true;
                            }
                        }

                        ShowFileManager.Log.ErrorFormat("Unknown content object type {0}", persistentContentObject.Type);
                        return false;
                    }
                }
                else
                {
                    ShowFileManager.Log.Error("Found Unknown / incomplete content object.");
                    return false;
                }
            }

            return true;
        }
    }
}
