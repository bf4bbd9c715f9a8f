/*
 * Turns a set of layouts into a serializable snapshot and rebuilds it from JSON. One constructor
 * flattens live Layout objects into private record classes. The other constructor rebuilds the
 * same records from a JObject, and ToJsonString writes them back out under the same keys, so the
 * two directions round-trip. All state lives in two lists: one entry per layout with its
 * background image and group membership, and one flat list of item placements across all layouts.
 * The two lists are joined only through element Guids.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Torverex.Devices.Arrangement;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.DataCollection
{
    /// <summary>
    /// Configuration-type collected data whose payload is layouts; both lists are private, so
    /// ToJsonString is the only way the content leaves an instance.
    /// </summary>
    internal sealed class LayoutData : CollectedData
    {
        #region JSON Parsing Helper Classes

        /// <summary>
        /// Flat record of one LayoutItem's Id, device name and 3D position, rotation and scale,
        /// kept in _layoutElements whichever layout or group the item belongs to.
        /// </summary>
        private sealed class LayoutData_ItemInGroup
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public double PositionX { get; set; }
            public double PositionY { get; set; }
            public double PositionZ { get; set; }
            public double Rotation_X { get; set; }
            public double Rotation_Y { get; set; }
            public double Rotation_Z { get; set; }
            public double ScaleX { get; set; }
            public double ScaleY { get; set; }
            public double ScaleZ { get; set; }
        }

        /// <summary>
        /// Record for one layout: the background image as Base64 plus a descriptor, that image's
        /// width, height, position and rotation, and group membership expressed as element Guids.
        /// </summary>
        private sealed class LayoutData_Layout
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public string BackgroundImageBase64 { get; set; }
            public string BackgroundImageDescription { get; set; }
            public double ScaleX { get; set; }
            public double ScaleY { get; set; }
            public double PositionX { get; set; }
            public double PositionY { get; set; }
            public double PositionZ { get; set; }
            public double Rotation_X { get; set; }
            public double Rotation_Y { get; set; }
            public double Rotation_Z { get; set; }
            /// <summary>
            /// Both lists start empty so the live-layout constructor can add to them; the JSON
            /// constructor replaces them and, through ?., leaves them null when their key is
            /// absent.
            /// </summary>
            public List<LayoutData_Group> Groups = new List<LayoutData_Group>();
            public List<Guid> AllOthersGroupItems = new List<Guid>();
        }

        /// <summary>
        /// A named, non-wildcard group; ItemGuids holds its members' element Ids in the group's own
        /// order.
        /// </summary>
        private sealed class LayoutData_Group
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public List<Guid> ItemGuids = new List<Guid>();
        }

        #endregion

        /// <summary>
        /// Every LayoutItem from every layout, appended in layout order and then element order.
        /// </summary>
        private readonly List<LayoutData_ItemInGroup> _layoutElements = new List<LayoutData_ItemInGroup>();
        /// <summary>
        /// One entry per source layout, in input order.
        /// </summary>
        private readonly List<LayoutData_Layout> _layouts = new List<LayoutData_Layout>();

        /// <summary>
        /// Handles each layout in three passes: named groups, then the wildcard remainder, then the
        /// item list. A background image that is not valid Base64 or not a readable image makes
        /// this constructor throw.
        /// </summary>
        public LayoutData(IEnumerable<Layout> layouts)
            : base(CollectedDataType.Configuration)
        {
            foreach (Layout layout in layouts)
            {
                // Element indices claimed by named groups; it is recreated for each layout because
                // the indices only have meaning within one Elements list.
                HashSet<int> groupedElementSet = new HashSet<int>();

                // Only the first LayoutImage counts as the background; later images are ignored,
                // and null means the layout has none.
                LayoutImage backgroundImage = layout.Elements.OfType<LayoutImage>().FirstOrDefault();
                string backgroundImageDescription = string.Empty;
                byte[] backgroundImageBytes;
                // True only when an image exists and its format is recognised. For an unrecognised
                // format, the bytes and the Text-only descriptor still come back, so the Base64
                // and the description below are filled while every geometry field falls back to 0.
                bool hasBackgroundImage = Get_B64_Bitmap_Representation_From_Layout_Object(backgroundImage,
                    out backgroundImageDescription, out backgroundImageBytes);
                // The Base64 field re-encodes the decoded bytes, so it is empty only when there is
                // no background image.
                LayoutData_Layout l = new LayoutData_Layout()
                {
                    ID = layout.ID,
                    Name = layout.Name,
                    BackgroundImageBase64 = (backgroundImageBytes == null) ? string.Empty : Convert.ToBase64String(backgroundImageBytes),
                    BackgroundImageDescription = backgroundImageDescription,
                    ScaleX = hasBackgroundImage ? backgroundImage.Width : 0,
                    ScaleY = hasBackgroundImage ? backgroundImage.Height : 0,
                    PositionX = hasBackgroundImage ? backgroundImage.PosX : 0,
                    PositionY = hasBackgroundImage ? backgroundImage.PosY : 0,
                    PositionZ = hasBackgroundImage ? backgroundImage.PosZ : 0,
                    Rotation_X = hasBackgroundImage ? backgroundImage.RotX : 0,
                    Rotation_Y = hasBackgroundImage ? backgroundImage.RotY : 0,
                    Rotation_Z = hasBackgroundImage ? backgroundImage.RotZ : 0
                };

                // This first pass must finish before the wildcard pass, because a wildcard group
                // can come earlier in Groups than the named groups whose members it has to
                // exclude.
                for (int group_idx = 0; group_idx < layout.Groups.Count; group_idx++)
                {
                    LayoutGroup group = layout.Groups[group_idx];
                    if (!group.IsWildcardGroup)
                    {
                        LayoutData_Group group_data = new LayoutData_Group();
                        group_data.Name = group.Name;
                        group_data.ID = group.ID;
                        // Items holds indices into the layout's Elements list; they are turned
                        // into element Ids here so the record no longer depends on list positions.
                        group_data.ItemGuids = group.Items.Select(item_idx => group.Layout.Elements[item_idx].Id).ToList();
                        l.Groups.Add(group_data);

                        for (int i = 0; i < group.Items.Count; i++)
                        {
                            groupedElementSet.Add(group.Items[i]);
                        }
                    }
                }

                // Items of the wildcard group that are not part of any other group
                for (int group_idx = 0; group_idx < layout.Groups.Count; group_idx++)
                {
                    LayoutGroup group = layout.Groups[group_idx];
                    if (group.IsWildcardGroup)
                    {
                        // Example: a named group with indices {0,2} and a wildcard group with
                        // {0,1,2,3} give AllOthersGroupItems holding the Ids of elements 1 and 3.
                        // Every wildcard group in the layout appends to the same list.
                        l.AllOthersGroupItems.AddRange(group.Items
                            .Where(item_idx => !groupedElementSet.Contains(item_idx))
                            .Select(other_item_id => group.Layout.Elements[other_item_id].Id));
                    }
                }

                // Collect all layout items
                for (int idx = 0; idx < layout.Elements.Count; idx++)
                {
                    // Only LayoutItem elements are listed; images and other element kinds are
                    // skipped. The Name comes from the item's Device, not from the item itself.
                    if (layout.Elements[idx] is LayoutItem item)
                    {
                        _layoutElements.Add(new LayoutData_ItemInGroup()
                        {
                            ID = item.Id,
                            Name = item.Device.Name,
                            PositionX = item.PosX,
                            PositionY = item.PosY,
                            PositionZ = item.PosZ,
                            Rotation_X = item.RotX,
                            Rotation_Y = item.RotY,
                            Rotation_Z = item.RotZ,
                            ScaleX = item.ScaleX,
                            ScaleY = item.ScaleY,
                            ScaleZ = item.ScaleZ
                        });
                    }
                }

                _layouts.Add(l);
            }
        }

        /// <summary>
        /// Rebuilds the records from the object ToJsonString writes; CollectedData.FromJsonString
        /// calls it once the type tag matches. Malformed values, such as a bad Guid, throw, and
        /// that caller turns any exception into a null result.
        /// </summary>
        public LayoutData(JObject json)
            : base(CollectedDataType.Configuration)
        {
            // AddRange runs the lazy Select immediately, so parse errors surface inside this
            // constructor rather than on later use.
            _layouts.AddRange(json[JsonKeyNames.LayoutDataLayoutsJsonKey]
                .Select(layout_json => new LayoutData_Layout()
                {
                    ID = Guid.Parse(layout_json[JsonKeyNames.LayoutDataLayoutIDJsonKey].Value<string>()),
                    Name = layout_json[JsonKeyNames.LayoutDataLayoutNameJsonKey].Value<string>(),
                    BackgroundImageBase64 = layout_json[JsonKeyNames.LayoutDataLayoutImageJsonKey].Value<string>(),
                    BackgroundImageDescription = layout_json[JsonKeyNames.LayoutDataLayoutImageDescriptionJsonKey].Value<string>(),
                    ScaleX = layout_json[JsonKeyNames.LayoutDataLayoutScaleXJsonKey].Value<double>(),
                    ScaleY = layout_json[JsonKeyNames.LayoutDataLayoutScaleYJsonKey].Value<double>(),
                    PositionX = layout_json[JsonKeyNames.LayoutDataLayoutPosXJsonKey].Value<double>(),
                    PositionY = layout_json[JsonKeyNames.LayoutDataLayoutPosYJsonKey].Value<double>(),
                    PositionZ = layout_json[JsonKeyNames.LayoutDataLayoutPosZJsonKey].Value<double>(),
                    Rotation_X = layout_json[JsonKeyNames.LayoutDataLayoutRotationXJsonKey].Value<double>(),
                    Rotation_Y = layout_json[JsonKeyNames.LayoutDataLayoutRotationYJsonKey].Value<double>(),
                    Rotation_Z = layout_json[JsonKeyNames.LayoutDataLayoutRotationZJsonKey].Value<double>(),
                    Groups = layout_json[JsonKeyNames.LayoutDataLayoutGroupsJsonKey]?.Select(group_json =>
                        new LayoutData_Group()
                        {
                            Name = group_json[JsonKeyNames.LayoutDataLayoutGroupNameJsonKey].Value<string>(),
                            ID = Guid.Parse(group_json[JsonKeyNames.LayoutDataLayoutGroupIDJsonKey].Value<string>()),
                            ItemGuids = group_json[JsonKeyNames.LayoutDataLayoutGroupItemRefsJsonKey]?.Select(
                                guid_item => Guid.Parse(guid_item.Value<string>())).ToList()
                        }).ToList(),
                    AllOthersGroupItems = layout_json[JsonKeyNames.LayoutDataLayoutAllOthersGroupItemsJsonKey]?.Select(item =>
                        Guid.Parse(item.Value<string>())).ToList()
                }));
            // Elements are read from their own top-level array, not from inside each layout,
            // matching the flat list that ToJsonString emits.
            _layoutElements.AddRange(json[JsonKeyNames.LayoutElementDataLayoutElementsJsonKey].
                Select(elem_json => new LayoutData_ItemInGroup()
                {
                    ID = Guid.Parse(elem_json[JsonKeyNames.LayoutElementDataIDJsonKey].Value<string>()),
                    Name = elem_json[JsonKeyNames.LayoutElementDataNameJsonKey].Value<string>(),
                    PositionX = elem_json[JsonKeyNames.LayoutElementPosXJsonKey].Value<double>(),
                    PositionY = elem_json[JsonKeyNames.LayoutElementPosYJsonKey].Value<double>(),
                    PositionZ = elem_json[JsonKeyNames.LayoutElementPosZJsonKey].Value<double>(),
                    Rotation_X = elem_json[JsonKeyNames.LayoutElementRotationXJsonKey].Value<double>(),
                    Rotation_Y = elem_json[JsonKeyNames.LayoutElementRotationYJsonKey].Value<double>(),
                    Rotation_Z = elem_json[JsonKeyNames.LayoutElementRotationZJsonKey].Value<double>(),
                    ScaleX = elem_json[JsonKeyNames.LayoutElementScaleXJsonKey].Value<double>(),
                    ScaleY = elem_json[JsonKeyNames.LayoutElementScaleYJsonKey].Value<double>(),
                    ScaleZ = elem_json[JsonKeyNames.LayoutElementScaleZJsonKey].Value<double>(),
                }));
        }

        /// <summary>
        /// Not stored: each read returns the current local time, so two reads differ and a
        /// deserialised instance does not keep the time it was written.
        /// </summary>
        public override DateTime Timestamp => DateTime.Now;

        /// <summary>
        /// Writes a single-line JSON object: first the type tag that FromJsonString switches on,
        /// then the flat element array, then the layouts with their nested groups.
        /// </summary>
        public override string ToJsonString()
        {
            return new JObject()
            {
                [JsonKeyNames.CollectedDataTypeJsonKey] = JsonKeyNames.CollectedDataType_LayoutData,
                [JsonKeyNames.LayoutElementDataLayoutElementsJsonKey] = new JArray(_layoutElements.Select(item => (object)new JObject() {
                    // A Guid enters through JToken's implicit conversion and serialises as a
                    // string, which the JSON constructor reads back with Guid.Parse.
                    [JsonKeyNames.LayoutElementDataIDJsonKey] = item.ID,
                    [JsonKeyNames.LayoutElementDataNameJsonKey] = item.Name,
                    [JsonKeyNames.LayoutElementPosXJsonKey] = item.PositionX,
                    [JsonKeyNames.LayoutElementPosYJsonKey] = item.PositionY,
                    [JsonKeyNames.LayoutElementPosZJsonKey] = item.PositionZ,
                    [JsonKeyNames.LayoutElementRotationXJsonKey] = item.Rotation_X,
                    [JsonKeyNames.LayoutElementRotationYJsonKey] = item.Rotation_Y,
                    [JsonKeyNames.LayoutElementRotationZJsonKey] = item.Rotation_Z,
                    [JsonKeyNames.LayoutElementScaleXJsonKey] = item.ScaleX,
                    [JsonKeyNames.LayoutElementScaleYJsonKey] = item.ScaleY,
                    [JsonKeyNames.LayoutElementScaleZJsonKey] = item.ScaleZ
                }).ToArray()),
                [JsonKeyNames.LayoutDataLayoutsJsonKey] = new JArray(_layouts.Select(l => (object)new JObject() {
                    [JsonKeyNames.LayoutDataLayoutIDJsonKey] = l.ID,
                    [JsonKeyNames.LayoutDataLayoutNameJsonKey] = l.Name,
                    [JsonKeyNames.LayoutDataLayoutImageJsonKey] = l.BackgroundImageBase64,
                    [JsonKeyNames.LayoutDataLayoutImageDescriptionJsonKey] = l.BackgroundImageDescription,
                    [JsonKeyNames.LayoutDataLayoutScaleXJsonKey] = l.ScaleX,
                    [JsonKeyNames.LayoutDataLayoutScaleYJsonKey] = l.ScaleY,
                    [JsonKeyNames.LayoutDataLayoutPosXJsonKey] = l.PositionX,
                    [JsonKeyNames.LayoutDataLayoutPosYJsonKey] = l.PositionY,
                    [JsonKeyNames.LayoutDataLayoutPosZJsonKey] = l.PositionZ,
                    [JsonKeyNames.LayoutDataLayoutRotationXJsonKey] = l.Rotation_X,
                    [JsonKeyNames.LayoutDataLayoutRotationYJsonKey] = l.Rotation_Y,
                    [JsonKeyNames.LayoutDataLayoutRotationZJsonKey] = l.Rotation_Z,
                    [JsonKeyNames.LayoutDataLayoutGroupsJsonKey] = new JArray(l.Groups.Select(group => (object)new JObject()
                    {
                        // Group item references are converted to strings explicitly, giving the
                        // same text form as the Guid-valued ID fields.
                        [JsonKeyNames.LayoutDataLayoutGroupIDJsonKey] = group.ID,
                        [JsonKeyNames.LayoutDataLayoutGroupNameJsonKey] = group.Name,
                        [JsonKeyNames.LayoutDataLayoutGroupItemRefsJsonKey] = new JArray(group.ItemGuids.Select(item => (object)item.ToString()).ToArray())
                    }).ToArray()),
                    [JsonKeyNames.LayoutDataLayoutAllOthersGroupItemsJsonKey] = new JArray(l.AllOthersGroupItems.Select(guid => (object)guid.ToString()).ToArray()),
                }).ToArray()),
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /* Helper method to decode the background image and determine its format descriptor */
        private static bool Get_B64_Bitmap_Representation_From_Layout_Object(LayoutImage bg_image,
            out string bitmap_descriptor, out byte[] bytes)
        {
            // The outputs are set before any check, so a null image leaves the caller with an
            // empty descriptor and null bytes.
            bitmap_descriptor = string.Empty;
            bytes = null;
            if (bg_image == null)
            {
                return false;
            }

            // Convert.FromBase64String throws FormatException on invalid input, and nothing in
            // this class catches it.
            bytes = Convert.FromBase64String(bg_image.ImageSource);
            /* Get image format descriptor */
            using (var ms = new MemoryStream(bytes, 0, bytes.Length))
            {
                // Image.FromStream throws ArgumentException when the bytes are not an image GDI+
                // can read; otherwise only RawFormat is consulted.
                Image img = Image.FromStream(ms);
                // The descriptor is the element's Text with the MIME type appended directly: Text
                // "floor" with PNG data gives "floorimage/png".
                bitmap_descriptor = bg_image.Text;
                if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Bmp))
                {
                    bitmap_descriptor += "image/bmp";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Emf))
                {
                    bitmap_descriptor += "image/emf";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Gif))
                {
                    bitmap_descriptor += "image/gif";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Icon))
                {
                    bitmap_descriptor += "image/ico";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Jpeg))
                {
                    bitmap_descriptor += "image/jpeg";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Png))
                {
                    bitmap_descriptor += "image/png";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Tiff))
                {
                    bitmap_descriptor += "image/tiff";
                }
                else if (Equals(img.RawFormat, System.Drawing.Imaging.ImageFormat.Wmf))
                {
                    bitmap_descriptor += "image/wmf";
                }
                else
                {
                    // The false result comes after bytes and the Text-only descriptor have already
                    // been assigned, and the caller keeps both.
                    return false;
                }
            }
            return true;
        }
    }
}
