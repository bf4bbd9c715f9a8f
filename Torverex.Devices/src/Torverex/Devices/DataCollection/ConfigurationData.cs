using Torverex.Devices.Arrangement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torverex.Devices.DataCollection
{
    /// <summary>
    /// Gets the configuration data.
    /// </summary>
    internal sealed class ConfigurationData : CollectedData
    {
        /// <summary>
        /// Devices.
        /// </summary>
        private readonly List<DeviceData> layoutElements = new List<DeviceData>();

        /// <summary>
        /// Layouts.
        /// </summary>
        private readonly List<LayoutData> groups = new List<LayoutData>();

        /// <summary>
        /// Create new <see cref="ConfigurationData"/>.
        /// </summary>
        /// <param name="layouts">Layouts.</param>
        public ConfigurationData(IEnumerable<Layout> layouts)
            : base(CollectedDataType.Configuration)
        {
            // Devices from every layout go into one flat list, while each layout's groups and
            // wildcards stay nested in their own LayoutData.
            foreach (var currentLayout in layouts)
            {
                // Holds element indices already claimed by a regular group. It is reset per
                // layout, so grouping in one layout never hides items of another.
                var groupedItems = new HashSet<int>();

                // Only the first LayoutImage of a layout is used. With none, the layout gets an
                // empty image and zero size, position and rotation.
                var layoutImage = currentLayout.Elements.OfType<LayoutImage>().FirstOrDefault();

                // FromBase64String throws a FormatException on text that is not valid Base64, and
                // Image.FromStream throws on bytes it cannot decode. Either aborts building the
                // whole configuration.
                var isValidLayoutImage = TryGetLayoutImageData(layoutImage, out var layoutImageDescription, out var layoutImageData);
                // ImageSource depends on data, not on the return value. A decodable image of an
                // unlisted format is still sent, but with zero geometry and a description without
                // an extension.
                var newLayout = new LayoutData()
                {
                    ID = currentLayout.ID,
                    Name = currentLayout.Name,
                    ImageSource = layoutImageData == null ? string.Empty : Convert.ToBase64String(layoutImageData),
                    ImageDescription = layoutImageDescription,
                    Width = isValidLayoutImage ? layoutImage.Width : 0,
                    Height = isValidLayoutImage ? layoutImage.Height : 0,
                    PosX = isValidLayoutImage ? layoutImage.PosX : 0,
                    PosY = isValidLayoutImage ? layoutImage.PosY : 0,
                    PosZ = isValidLayoutImage ? layoutImage.PosZ : 0,
                    RotX = isValidLayoutImage ? layoutImage.RotX : 0,
                    RotY = isValidLayoutImage ? layoutImage.RotY : 0,
                    RotZ = isValidLayoutImage ? layoutImage.RotZ : 0,
                };

                // 1. Add regular groups.
                for (int i = 0; i < currentLayout.Groups.Count; i++)
                {
                    // Group items are indices into the layout's Elements. They are sent as the
                    // element Ids, not as the indices.
                    var group = currentLayout.Groups[i];
                    // Wildcard groups are skipped here so that the second pass sees every regular
                    // item first.
                    if (group.IsWildcardGroup)
                    {
                        continue;
                    }

                    // Items may repeat within a group. They are copied as they stand, without
                    // dropping duplicates.
                    newLayout.Groups.Add(new GroupData()
                    {
                        Name = group.Name,
                        ID = group.ID,
                        Items = group.Items.Select(x => group.Layout.Elements[x].Id).ToList(),
                    });

                    // An item counts as grouped if any regular group of this layout holds it.
                    for (int j = 0; j < group.Items.Count; j++)
                    {
                        groupedItems.Add(group.Items[j]);
                    }
                }

                // 2. Add wildcard groups of ungrouped items.
                for (int i = 0; i < currentLayout.Groups.Count; i++)
                {
                    // This pass must run after the first, or groupedItems would still be
                    // incomplete when wildcards are filtered.
                    var group = currentLayout.Groups[i];
                    if (!group.IsWildcardGroup)
                    {
                        continue;
                    }

                    // Every wildcard group is appended in turn, so an ungrouped item held by two
                    // wildcard groups appears twice.
                    newLayout.Wildcards.AddRange(group.Items.Where(x => !groupedItems.Contains(x)).Select(x => group.Layout.Elements[x].Id));
                }

                // 3. Add layout elements.
                for (int i = 0; i < currentLayout.Elements.Count; i++)
                {
                    // Elements of other types, such as the LayoutImage, are left out of the device
                    // list.
                    var currentElement = currentLayout.Elements[i] as LayoutItem;
                    if (currentElement == null)
                    {
                        continue;
                    }

                    layoutElements.Add(new DeviceData
                    {
                        ID = currentElement.Id,
                        Name = currentElement.Device.Name,
                        PosX = currentElement.PosX,
                        PosY = currentElement.PosY,
                        PosZ = currentElement.PosZ,
                        RotX = currentElement.RotX,
                        RotY = currentElement.RotY,
                        RotZ = currentElement.RotZ,
                        ScaleX = currentElement.ScaleX,
                        ScaleY = currentElement.ScaleY,
                        ScaleZ = currentElement.ScaleZ,
                    });
                }

                // 4. Add layout to list.
                this.groups.Add(newLayout);
            }
        }

        /// <summary>
        /// Creates new <see cref="ConfigurationData"/> from JSON message.
        /// </summary>
        /// <param name="source">Message content.</param>
        public ConfigurationData(JObject source)
            : base(CollectedDataType.Configuration)
        {
            // This reads the shape that ToJsonString writes. Layouts sit under the key "groups",
            // and each layout's wildcards under "Items". A missing "groups" or "Items" key throws
            // a null reference here, and a missing numeric field fails its cast.
            groups.AddRange(source[nameof(this.groups)].Select(l => new LayoutData()
            {
                ID = Guid.Parse((string)l[nameof(LayoutData.ID)]),
                Name = (string)l[nameof(LayoutData.Name)],
                ImageSource = (string)l[nameof(LayoutData.ImageSource)],
                ImageDescription = (string)l[nameof(LayoutData.ImageDescription)],
                Width = (double)l[nameof(LayoutData.Width)],
                Height = (double)l[nameof(LayoutData.Height)],
                PosX = (double)l[nameof(LayoutData.PosX)],
                PosY = (double)l[nameof(LayoutData.PosY)],
                PosZ = (double)l[nameof(LayoutData.PosZ)],
                RotX = (double)l[nameof(LayoutData.RotX)],
                RotY = (double)l[nameof(LayoutData.RotY)],
                RotZ = (double)l[nameof(LayoutData.RotZ)],
                Groups = l[nameof(LayoutData.Groups)]?.Select(gl => new GroupData()
                    {
                        Name = (string)gl[nameof(GroupData.Name)],
                        ID = Guid.Parse((string)gl[nameof(GroupData.ID)]),
                        Items = gl[nameof(GroupData.Items)]?.Select(d => Guid.Parse((string)d)).ToList(),
                    }).ToList(),
                Wildcards = l[nameof(GroupData.Items)]?.Select(d => Guid.Parse((string)d)).ToList(),
            }));
            // Devices are read from the top-level "Items" key. Each is written as a JSON object,
            // unlike the plain Id strings that "Items" holds inside a layout.
            layoutElements.AddRange(source[nameof(GroupData.Items)].Select(l => new DeviceData
            {
                ID = Guid.Parse((string)l[nameof(DeviceData.ID)]),
                Name = (string)l[nameof(DeviceData.Name)],
                PosX = (double)l[nameof(DeviceData.PosX)],
                PosY = (double)l[nameof(DeviceData.PosY)],
                PosZ = (double)l[nameof(DeviceData.PosZ)],
                RotX = (double)l[nameof(DeviceData.RotX)],
                RotY = (double)l[nameof(DeviceData.RotY)],
                RotZ = (double)l[nameof(DeviceData.RotZ)],
                ScaleX = (double)l[nameof(DeviceData.ScaleX)],
                ScaleY = (double)l[nameof(DeviceData.ScaleY)],
                ScaleZ = (double)l[nameof(DeviceData.ScaleZ)],
            }));
        }

        /// <summary>
        /// Gets the device data.
        /// </summary>
        private sealed class DeviceData
        {
            /// <summary>
            /// Gets or sets the device ID.
            /// </summary>
            public Guid ID { get; set; }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the position on x-axis.
            /// </summary>
            public double PosX { get; set; }

            /// <summary>
            /// Gets or sets the position on y-axis.
            /// </summary>
            public double PosY { get; set; }

            /// <summary>
            /// Gets or sets the position on z-axis.
            /// </summary>
            public double PosZ { get; set; }

            /// <summary>
            /// Gets or sets the rotation on x-axis.
            /// </summary>
            public double RotX { get; set; }

            /// <summary>
            /// Gets or sets the rotation on y-axis.
            /// </summary>
            public double RotY { get; set; }

            /// <summary>
            /// Gets or sets the rotation on z-axis.
            /// </summary>
            public double RotZ { get; set; }

            /// <summary>
            /// Gets or sets the scale on x-axis.
            /// </summary>
            public double ScaleX { get; set; }

            /// <summary>
            /// Gets or sets the scale on y-axis.
            /// </summary>
            public double ScaleY { get; set; }

            /// <summary>
            /// Gets or sets the scale on z-axis.
            /// </summary>
            public double ScaleZ { get; set; }
        }

        /// <summary>
        /// Layout data.
        /// </summary>
        private sealed class LayoutData
        {
            /// <summary>
            /// Gets or sets the ID of this layout.
            /// </summary>
            public Guid ID { get; set; }

            /// <summary>
            /// Gets or sets the name of this layout.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the image source.
            /// </summary>
            public string ImageSource { get; set; }

            /// <summary>
            /// Gets or sets the image description.
            /// </summary>
            public string ImageDescription { get; set; }

            /// <summary>
            /// Gets or sets the width of the item in layout units.
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// Gets or sets the height of the item in layout units.
            /// </summary>
            public double Height { get; set; }

            /// <summary>
            /// Gets or sets the x-coordinate of the item.
            /// </summary>
            public double PosX { get; set; }

            /// <summary>
            /// Gets or sets the y-coordinate of the item.
            /// </summary>
            public double PosY { get; set; }

            /// <summary>
            /// Gets or sets the z-coordinate of the item.
            /// </summary>
            public double PosZ { get; set; }

            /// <summary>
            /// Gets or sets the rotation around x-axis of the item.
            /// </summary>
            public double RotX { get; set; }

            /// <summary>
            /// Gets or sets the rotation around y-axis of the item.
            /// </summary>
            public double RotY { get; set; }

            /// <summary>
            /// Gets or sets the rotation around z-axis of the item.
            /// </summary>
            public double RotZ { get; set; }

            /// <summary>
            /// Gets or sets the wildcard group items.
            /// </summary>
            public List<Guid> Wildcards { get; set; } = new List<Guid>();

            /// <summary>
            /// Gets or sets the groups.
            /// </summary>
            public List<GroupData> Groups { get; set; } = new List<GroupData>();
        }

        /// <summary>
        /// Group data.
        /// </summary>
        private sealed class GroupData
        {
            /// <summary>
            /// Gets or sets the ID of this group.
            /// </summary>
            public Guid ID { get; set; }

            /// <summary>
            /// Gets or sets the name of this group.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the items.
            /// </summary>
            public List<Guid> Items { get; set; } = new List<Guid>();
        }

        /// <summary>
        /// Gets the time stamp of the data.
        /// </summary>
        public override DateTime Timestamp => DateTime.Now;

        /// <inheritdoc/>
        public override string ToJsonString()
        {
            // Key names come from nameof of the fields and properties, so renaming "groups" or
            // GroupData.Items changes the message format. The JSON constructor must then be
            // changed in step.
            return new JObject
            {
                { "messageType", "Configuration" },
                { nameof(GroupData.Items), new JArray(this.layoutElements.Select(i => new JObject
                {
                    { nameof(DeviceData.ID), i.ID },
                    { nameof(DeviceData.Name), i.Name },
                    { nameof(DeviceData.PosX), i.PosX },
                    { nameof(DeviceData.PosY), i.PosY },
                    { nameof(DeviceData.PosZ), i.PosZ },
                    { nameof(DeviceData.RotX), i.RotX },
                    { nameof(DeviceData.RotY), i.RotY },
                    { nameof(DeviceData.RotZ), i.RotZ },
                    { nameof(DeviceData.ScaleX), i.ScaleX },
                    { nameof(DeviceData.ScaleY), i.ScaleY },
                    { nameof(DeviceData.ScaleZ), i.ScaleZ },
                }).ToArray()) },
                { nameof(this.groups), new JArray(this.groups.Select(l => new JObject
                {
                    { nameof(LayoutData.ID), l.ID },
                    { nameof(LayoutData.Name), l.Name },
                    { nameof(LayoutData.ImageSource), l.ImageSource },
                    { nameof(LayoutData.ImageDescription), l.ImageDescription },
                    { nameof(LayoutData.Width), l.Width },
                    { nameof(LayoutData.Height), l.Height },
                    { nameof(LayoutData.PosX), l.PosX },
                    { nameof(LayoutData.PosY), l.PosY },
                    { nameof(LayoutData.PosZ), l.PosZ },
                    { nameof(LayoutData.RotX), l.RotX },
                    { nameof(LayoutData.RotY), l.RotY },
                    { nameof(LayoutData.RotZ), l.RotZ },
                    { nameof(LayoutData.Groups), new JArray(l.Groups.Select(g => new JObject
                    {
                        { nameof(GroupData.ID), g.ID },
                        { nameof(GroupData.Name), g.Name },
                        { nameof(GroupData.Items), new JArray(g.Items.Select(i => i.ToString()).ToArray()) },
                    }).ToArray()) },
                    { nameof(GroupData.Items), new JArray(l.Wildcards.Select(i => i.ToString()).ToArray()) },
                }).ToArray()) },
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// Tries to get layout image description and data.
        /// </summary>
        /// <param name="layoutImage">Layout image.</param>
        /// <param name="description">Description.</param>
        /// <param name="data">Data.</param>
        /// <returns>True if success, otherwise false.</returns>
        private static bool TryGetLayoutImageData(LayoutImage layoutImage, out string description, out byte[] data)
        {
            // The outputs are set first because out parameters need a value on every return path,
            // including a null image.
            description = string.Empty;
            data = null;

            if (layoutImage == null)
            {
                return false;
            }

            data = Convert.FromBase64String(layoutImage.ImageSource);
            using (var ms = new MemoryStream(data, 0, data.Length))
            {
                // The image is decoded only to learn its real format. Neither its size nor its
                // pixels are used.
                var staticImage = System.Drawing.Image.FromStream(ms);
                // The extension is chosen from the decoded format, not from the stored text. For
                // example, text "Floor1" with PNG bytes gives "Floor1.png".
                description = layoutImage.Text;

                if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Bmp))
                {
                    description += ".bmp";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Emf))
                {
                    description += ".emf";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Gif))
                {
                    description += ".gif";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Icon))
                {
                    description += ".ico";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Jpeg))
                {
                    description += ".jpg";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Png))
                {
                    description += ".png";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Tiff))
                {
                    description += ".tif";
                }
                else if (Equals(staticImage.RawFormat, System.Drawing.Imaging.ImageFormat.Wmf))
                {
                    description += ".wmf";
                }
                else
                {
                    // An unknown format leaves the description without an extension and data still
                    // filled. The caller then drops the geometry but keeps the image bytes.
                    return false;
                }

                return true;
            }
        }
    }
}
