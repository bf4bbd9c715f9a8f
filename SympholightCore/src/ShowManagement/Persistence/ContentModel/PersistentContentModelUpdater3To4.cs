/*
 * Upgrades a persistent content model from version 3 to version 4 by changing, in place, the
 * preview property of button and toggle button objects. Any preview value that starts with
 * "hover", in any letter case, becomes the None preview mode. The updater declares its model type
 * and its one source version. UpdateModel returns the input unchanged unless it is a content model
 * at version 3; otherwise it changes that same instance and returns it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.Model;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    internal sealed class PersistentContentModelUpdater3To4 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentContentModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            // Version 3 is the only source version this updater accepts.
            var ret = new List<int>() { 3 };
            return ret.AsReadOnly();
        }

        private const string HoverPropertyValue = "hover";

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            PersistentContentModel pcModel = previousModel as PersistentContentModel;
            // The version is read through the interface, so a content model at any other version
            // passes through unchanged; allModels is never consulted.
            if (pcModel == null || previousModel.Version != 3)       // bail out
                return previousModel;

            // The version is set before the scan, on the same object that is returned.
            pcModel.Version = 4;

            // replace "hover" preview property of Button and ToggleButton
            for (int i = 0; i < pcModel.ContentObjects.Count; i++)
            {
                PersistentContentObject currentContentObject = pcModel.ContentObjects[i];
                if (currentContentObject.Type == ApButton.Type.Identifier ||
                    currentContentObject.Type == ApToggleButton.Type.Identifier)
                {
                    for (int j = 0; j < currentContentObject.Properties.Count; j++)
                    {
                        PersistentContentObjectProperty property = currentContentObject.Properties[j];
                        // Within a matching object, every property with the preview identifier is
                        // checked, not only the first one.
                        if (property.Name == ApButtonSettings.PropertyPreview.Identifier)
                        {
                            string propertyValue = property.Value;

                            // This is a prefix test that ignores case, so "Hover" and
                            // "hoverAndClick" both become None, while "click" is kept.
                            if (propertyValue.StartsWith(HoverPropertyValue, StringComparison.OrdinalIgnoreCase))
                                property.Value = ApPreviewMode.None.ToString();
                        }
                    }
                }
            }

            return pcModel;
        }
    }
}
