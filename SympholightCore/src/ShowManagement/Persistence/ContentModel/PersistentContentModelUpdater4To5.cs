/*
 * Upgrades a persistent content model from version 4 to version 5 in place, with one rule for each
 * object type. Sliders with an empty thumb image get a media library image, plus a track width of
 * 13 and a None shape. Buttons and toggle buttons have their legacy "Shape" property renamed.
 * Objects typed "ShowInformation" get the current identifier and display name. The size values of
 * running text effects are inverted. The MediaManager given to the constructor is used only by
 * GetOldSliderThumbImage, which either reuses an image named OldFaderThumb or imports the embedded
 * fader PNG. Because an imported image carries that name, later sliders find it instead of adding
 * it again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Contracts.Content;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects;
using System.Globalization;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    internal sealed class PersistentContentModelUpdater4To5 : IPersistentModelUpdater
    {

        /// <summary>
        /// This manifest resource name is built from the namespace of the ReadMe type.
        /// GetOldSliderThumbImage opens it from the assembly that contains that type.
        /// </summary>
        private readonly string _oldFaderResourceName = typeof(Torverex.Content.ActionPad.Resources.html.ReadMe).Namespace + ".images.faderhandle.png";
        /// <summary>
        /// The same display name serves as the lookup key and as the name of an imported image, so
        /// repeated upgrades share one library item.
        /// </summary>
        private const string OldFaderName = "OldFaderThumb";

        private const string OldButtonShapeName = "Shape";

        public PersistentContentModelUpdater4To5(MediaManager mediaManager)
        {
            _mediaManager = mediaManager;
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentContentModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            var ret = new List<int>() { 4 };
            return ret.AsReadOnly();
        }

        /// <summary>
        /// The media library used to find or add the slider thumb image.
        /// </summary>
        private MediaManager _mediaManager;

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            PersistentContentModel pcModel = previousModel as PersistentContentModel;
            // Anything that is not a content model at version 4 is returned unchanged.
            if (pcModel == null || previousModel.Version != 4)       // bail out
                return previousModel;

            pcModel.Version = 5;

            for (int i = 0; i < pcModel.ContentObjects.Count; i++)
            {
                PersistentContentObject currentContentObject = pcModel.ContentObjects[i];
                if (currentContentObject.Type == ApSlider.Type.Identifier)
                {
                    for (int j = 0; j < currentContentObject.Properties.Count; j++)
                    {
                        PersistentContentObjectProperty property = currentContentObject.Properties[j];
                        if (property.Name == ApSlider.PropertyThumbImage.Identifier)
                        {
                            // Only sliders whose thumb image is null or empty are changed; a
                            // slider with an image keeps all of its properties.
                            if (String.IsNullOrEmpty(property.Value))
                            {
                                IMediaLibraryItemInternal oldImage = GetOldSliderThumbImage();
                                // If no image is obtained, the property stays empty and no track
                                // width or shape properties are added.
                                if (oldImage != null)
                                {
                                    // The thumb image property holds the string form of the
                                    // library item's Id.
                                    property.Value = oldImage.Id.ToString();

                                    // add TrackWidth store property
                                    var p1 = new PersistentContentObjectProperty();
                                    p1.Name = ApSlider.PropertyTrackWidth.Identifier;
                                    p1.Value = "13";
                                    // The loop condition rereads Count, so the j loop also visits
                                    // the two properties added here; their names differ from the
                                    // thumb image identifier, so they are skipped.
                                    currentContentObject.Properties.Add(p1);

                                    // add shape store property
                                    var p2 = new PersistentContentObjectProperty();
                                    p2.Name = ApSlider.PropertyShape.Identifier;
                                    p2.Value = ApSliderShapeMode.None.ToString();
                                    currentContentObject.Properties.Add(p2);
                                }
                            }
                        }
                    }
                }
                else if (currentContentObject.Type == ApButton.Type.Identifier ||
                         currentContentObject.Type == ApToggleButton.Type.Identifier)
                {
                    for (int i2 = 0; i2 < currentContentObject.Properties.Count; i2++)
                    {
                        PersistentContentObjectProperty property = currentContentObject.Properties[i2];
                        // Only the name changes; the stored shape value is kept as it is.
                        if (property.Name == OldButtonShapeName)
                        {
                            property.Name = ApButtonSettings.PropertyShape.Identifier;
                        }
                    }
                }
                else if (currentContentObject.Type == "ShowInformation")            // old identifier of Show information effect
                {
                    // The type is replaced first. The properties below are then rewritten only
                    // when they hold the exact old literal values, and other values stay.
                    currentContentObject.Type = ShowInformation.Type.Identifier;
                    foreach (PersistentContentObjectProperty property in currentContentObject.Properties)
                    {
                        if (property.Name == "Identifier" &&
                            property.Value == "ShowInformation")        // old identifier of Show information effect
                        {
                            property.Value = ShowInformation.Type.Identifier;
                        }
                        else if (property.Name == "DisplayName" &&
                                 property.Value == "Show Information")      // old display name of Show information effect
                        {
                            property.Value = ShowInformation.Type.Name;
                        }
                    }
                }
                else if (currentContentObject.Type == RunningTextEffect.Type.Identifier)
                {
                    for (int i2 = 0; i2 < currentContentObject.Properties.Count; i2++)
                    {
                        PersistentContentObjectProperty property = currentContentObject.Properties[i2];
                        if (property.Name == RunningTextEffect.PropertySize.Identifier)
                        {
                            // The value is parsed and written with the invariant culture, so
                            // separators do not depend on the machine locale. For example, "4"
                            // becomes 0.25 and is stored as "0.25", and "0.5" is stored as "2".
                            double val = Double.Parse(property.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
                            double newVal = 1.0 / val;      // inverse
                            property.Value = newVal.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }

            }

            return pcModel;
        }

        private IMediaLibraryItemInternal GetOldSliderThumbImage()
        {
            // find already present one
            IMediaLibraryImageItemInternal oldImageItem = null;
            // This is a linear search of the current media items, and the first item whose display
            // name matches wins.
            foreach (IMediaLibraryImageItemInternal item in _mediaManager.GetMediaItems())
            {
                if (item.DisplayName == OldFaderName)
                {
                    oldImageItem = item;
                    break;
                }
            }

            if (oldImageItem == null)       // add
            {
                // GetTempFileName creates an empty file. The embedded image is copied into it
                // before it is added to the library.
                string tempFilePath = Path.GetTempFileName();
                using (Stream assemblyStream = Assembly.GetAssembly(typeof(Torverex.Content.ActionPad.Resources.html.ReadMe)).GetManifestResourceStream(_oldFaderResourceName))
                {
                    using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                    {
                        assemblyStream.CopyTo(fileStream);
                    }
                }

                IMediaLibraryItemInternal folderItem = null;
                // The new image goes into the first library element that is a folder with the
                // Image category.
                foreach (IMediaLibraryItemInternal item in _mediaManager.Library.Elements)
                {
                    if (item.ItemType == MediaTopologyType.Folder &&
                        item.Category == MediaFileType.Image)
                    {
                        folderItem = item;
                        break;
                    }
                }

                // The manager is given this updater as the first argument, with the temp path and
                // the folder Id. The "as" cast gives null if the added item is not an image item,
                // and the caller then leaves the slider unchanged.
                oldImageItem = _mediaManager.Add(this, OldFaderName, tempFilePath, folderItem.Id, MediaTopologyType.File, MediaFileType.Image) as IMediaLibraryImageItemInternal;
            }

            // This is either the existing item with the old fader name or the newly added one.
            return oldImageItem;
        }
    }
}
