/*
 * Builds a configuration snapshot of layouts and their placed items, either from live Layout
 * objects or from a JObject, and writes it out as one compact JSON string. The Layout constructor
 * flattens each layout. Its first LayoutImage is decoded to find an extension and placement.
 * Non-wildcard groups become GroupData with element ids, and wildcard groups add only the elements
 * that no named group holds. Every LayoutItem becomes an ItemData in one flat list shared by all
 * layouts. The JObject constructor reads the same keys that ToJsonString, ItemToJson, LayoutToJson
 * and GroupToJson write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.DataCollection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace A
{
    internal sealed class NEX : CollectedData
    {
        /// <summary>
        /// One flat list of every LayoutItem from every layout, in layout order and then element
        /// order; layouts refer to these entries only through the Guid lists in their Items and
        /// groups.
        /// </summary>
        private readonly List<ItemData> items = new List<ItemData>();
        /// <summary>
        /// One LayoutData per input layout, in the order the enumerable yields them.
        /// </summary>
        private readonly List<LayoutData> layouts = new List<LayoutData>();

        public NEX(IEnumerable<Layout> list) : base(CollectedDataType.Configuration)
        {
            foreach (Layout layout in list)
            {
                // Only the first LayoutImage among the elements is used and any further ones are
                // ignored; FirstOrDefault gives null when the layout has none.
                var     layoutImage = Enumerable.FirstOrDefault(Enumerable.OfType<LayoutImage>(layout.Elements));
                string  imageExt   = string.Empty;
                byte[]  array      = null;
                // The && keeps TryGetImage from running when there is no image. isOk is false both
                // when there is no image and when the format is not one TryGetImage recognizes. In
                // that second case array and imageExt are still filled in, so Image can carry data
                // while the geometry below stays zero.
                bool    isOk       = layoutImage != null && TryGetImage(layoutImage, out imageExt, out array);
                var layoutData = new LayoutData();
                layoutData.Id = layout.ID;
                layoutData.Name = layout.Name;
                // The decoded bytes are encoded to base64 again, so Image holds base64 text, or an
                // empty string when nothing was decoded.
                layoutData.Image = ((array == null) ? string.Empty : Convert.ToBase64String(array));
                layoutData.ImageExtension = imageExt;
                // Width, height, position and rotation all fall back to 0.0 unless an image was
                // found and its format recognized.
                layoutData.Width = (isOk ? layoutImage.Width : 0.0);
                layoutData.Height = (isOk ? layoutImage.Height : 0.0);
                layoutData.PosX = (isOk ? layoutImage.PosX : 0.0);
                layoutData.PosY = (isOk ? layoutImage.PosY : 0.0);
                layoutData.PosZ = (isOk ? layoutImage.PosZ : 0.0);
                layoutData.RotX = (isOk ? layoutImage.RotX : 0.0);
                layoutData.RotY = (isOk ? layoutImage.RotY : 0.0);
                layoutData.RotZ = (isOk ? layoutImage.RotZ : 0.0);
                // Collects the element indexes held by any non-wildcard group, so that the
                // wildcard pass can leave them out.
                var groupedItems = new HashSet<int>();
                // This pass must finish before the wildcard pass below, because the wildcard
                // filter reads groupedItems; if the passes ran together, an element could be
                // listed under both a named group and the layout's own Items.
                for (int i = 0; i < layout.Groups.Count; i++)
                {
                    LayoutGroup group = layout.Groups[i];
                    if (!group.IsWildcardGroup)
                    {
                        var groupData = new GroupData();
                        groupData.Name = group.Name;
                        groupData.Id = group.ID;
                        // group.Items holds indexes into the layout's Elements, and these are
                        // turned into element Ids; for example, indexes [0, 2] become the Ids of
                        // elements 0 and 2.
                        groupData.Items = group.Items.Select(index => group.Layout.Elements[index].Id).ToList();
                        layoutData.Groups.Add(groupData);
                        for (int j = 0; j < group.Items.Count; j++)
                        {
                            groupedItems.Add(group.Items[j]);
                        }
                    }
                }
                // Worked example: a named group holds indexes {1, 3} and the wildcard group holds
                // {0, 1, 2, 3}; layoutData.Items then receives the Ids of elements 0 and 2 only.
                for (int k = 0; k < layout.Groups.Count; k++)
                {
                    LayoutGroup wildcardGroup = layout.Groups[k];
                    if (wildcardGroup.IsWildcardGroup)
                    {
                        layoutData.Items
                            .AddRange(wildcardGroup.Items
                                 .Where(index => !groupedItems.Contains(index))
                                 .Select(index => wildcardGroup.Layout.Elements[index].Id));
                    }
                }
                // Every element that is a LayoutItem becomes an ItemData, whether or not any group
                // holds it.
                for (int l = 0; l < layout.Elements.Count; l++)
                {
                    // Elements that are not LayoutItem, such as the LayoutImage, are skipped.
                    if (!(layout.Elements[l] is LayoutItem item))
                    {
                        continue;
                    }
                    var itemData = new ItemData();
                    itemData.Id     = item.Id;
                    // Assumes every item has a device.
                    itemData.Name   = item.Device.Name;
                    itemData.PosX   = item.PosX;
                    itemData.PosY   = item.PosY;
                    itemData.PosZ   = item.PosZ;
                    itemData.RotX   = item.RotX;
                    itemData.RotY   = item.RotY;
                    itemData.RotZ   = item.RotZ;
                    itemData.ScaleX = item.ScaleX;
                    itemData.ScaleY = item.ScaleY;
                    itemData.ScaleZ = item.ScaleZ;
                    // Items go into the shared NEX list rather than into layoutData, so an
                    // ItemData does not record which layout it came from.
                    items.Add(itemData);
                }
                layouts.Add(layoutData);
            }
        }

        /// <summary>
        /// Both top-level keys must be present. A missing key makes the indexer return null, and
        /// Select then throws ArgumentNullException.
        /// </summary>
        public NEX(JObject obj) : base(CollectedDataType.Configuration)
        {
            layouts.AddRange(obj[CXX.E(70494)].Select(token => ParseLayout(token)));
            items.AddRange(obj[CXX.E(36696)].Select(token => ParseItem(token)));
        }

        /// <summary>
        /// Read again at each access, so the value is the local time of the read and not the time
        /// the data was gathered.
        /// </summary>
        public override DateTime Timestamp => DateTime.Now;

        /// <summary>
        /// Writes a fixed marker pair first, then the items array, then the layouts array;
        /// Formatting.None gives a single line with no indentation.
        /// </summary>
        public override string ToJsonString()
        {
            return new JObject
            {
                {
                    CXX.E(36184),
                    CXX.E(70443)
                },
                {
                    CXX.E(36696),
                    new JArray(items.Select(item => ItemToJson(item)).ToArray())
                },
                {
                    CXX.E(70494),
                    new JArray(layouts.Select(layout => LayoutToJson(layout)).ToArray())
                }
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// Decodes ImageSource from base64 and loads it with System.Drawing only to read RawFormat.
        /// It then appends a per-format suffix to the element's Text. Eight formats are checked,
        /// and true means one of them matched. Invalid base64 throws FormatException, and bytes
        /// that are not a readable image make Image.FromStream throw instead of returning false.
        /// </summary>
        private static bool TryGetImage(LayoutImage layoutImage, out string imageExt, out byte[] byteImg)
        {
            imageExt = string.Empty;
            byteImg = null;
            if (layoutImage == null)
            {
                return false;
            }
            // byteImg is set before the format is checked, so a caller still gets the bytes when
            // the method returns false.
            byteImg = Convert.FromBase64String(layoutImage.ImageSource);
            System.Drawing.Image image;
            using (var stream = new MemoryStream(byteImg, 0, byteImg.Length))
            {
                image = System.Drawing.Image.FromStream(stream);
                // The extension starts as the element's Text and the matching branch adds its
                // suffix; when no branch matches, it stays as the bare Text.
                imageExt = layoutImage.Text;
                if (Equals(image.RawFormat, ImageFormat.Bmp))
                {
                    imageExt += CXX.E(70505);
                    return true;
                }
                if (Equals(image.RawFormat, ImageFormat.Emf))
                {
                    imageExt += CXX.E(70514);
                    return true;
                }
                if (Equals(image.RawFormat, ImageFormat.Gif))
                {
                    imageExt += CXX.E(70523);
                    return true;
                }
                if (Equals(image.RawFormat, ImageFormat.Icon))
                {
                    imageExt += CXX.E(70532);
                    return true;
                }
                if (Equals(image.RawFormat, ImageFormat.Jpeg))
                {
                    imageExt += CXX.E(70541);
                    return true;
                }
                if (Equals(image.RawFormat, ImageFormat.Png))
                {
                    imageExt += CXX.E(70550);
                    return true;
                }
                if (Equals(image.RawFormat, ImageFormat.Tiff))
                {
                    imageExt += CXX.E(70559);
                    return true;
                }
                // Wmf is checked last, and any other RawFormat, such as MemoryBmp or Exif, ends
                // here with false.
                if (!Equals(image.RawFormat, ImageFormat.Wmf))
                {
                    return false;
                }
                imageExt += CXX.E(70570);
                return true;
            }
        }

        /// <summary>
        /// Reads one layout entry written by LayoutToJson. The scalar keys must all be present. The
        /// groups and items keys are optional, and when one is absent its list is null, not the
        /// empty list a new LayoutData starts with.
        /// </summary>
        private static LayoutData ParseLayout(JToken a)
        {
            var layoutData = new LayoutData();
            // Ids are stored as strings and parsed with Guid.Parse, which throws FormatException
            // on text that is not a Guid.
            layoutData.Id = Guid.Parse(a[CXX.E(6643)].Value<string>());
            layoutData.Name = a[CXX.E(1887)].Value<string>();
            layoutData.Image = a[CXX.E(76137)].Value<string>();
            layoutData.ImageExtension = a[CXX.E(76148)].Value<string>();
            layoutData.Width = a[CXX.E(76175)].Value<double>();
            layoutData.Height = a[CXX.E(76186)].Value<double>();
            layoutData.PosX = a[CXX.E(74440)].Value<double>();
            layoutData.PosY = a[CXX.E(74449)].Value<double>();
            layoutData.PosZ = a[CXX.E(74458)].Value<double>();
            layoutData.RotX = a[CXX.E(76199)].Value<double>();
            layoutData.RotY = a[CXX.E(76208)].Value<double>();
            layoutData.RotZ = a[CXX.E(76217)].Value<double>();
            JToken jToken = a[CXX.E(1874)];
            // Replaces the default empty list with a parsed one, or with null when the key is
            // absent.
            layoutData.Groups = ((jToken != null) ? jToken.Select(token => ParseGroup(token)).ToList() : null);
            JToken jToken2 = a[CXX.E(36696)];
            layoutData.Items = ((jToken2 != null) ? jToken2.Select(token => Guid.Parse(token.Value<string>())).ToList() : null);
            return layoutData;
        }

        /// <summary>
        /// Reads a group written by GroupToJson; a missing items key leaves Items null.
        /// </summary>
        private static GroupData ParseGroup(JToken a)
        {
            var groupData = new GroupData();
            groupData.Name = a[CXX.E(1887)].Value<string>();
            groupData.Id = Guid.Parse(a[CXX.E(6643)].Value<string>());
            JToken jToken = a[CXX.E(36696)];
            groupData.Items = ((jToken != null) ? jToken.Select(token => Guid.Parse(token.Value<string>())).ToList() : null);
            return groupData;
        }

        /// <summary>
        /// Reads the same eleven keys that ItemToJson writes, so an item survives a write and read
        /// unchanged apart from double formatting.
        /// </summary>
        private static ItemData ParseItem(JToken a)
        {
            var item = new ItemData();
            item.Id = Guid.Parse(a[CXX.E(6643)]
                .Value<string>());
            item.Name = a[CXX.E(1887)]
                .Value<string>();
            item.PosX = a[CXX.E(74440)]
                .Value<double>();
            item.PosY = a[CXX.E(74449)]
                .Value<double>();
            item.PosZ = a[CXX.E(74458)]
                .Value<double>();
            item.RotX = a[CXX.E(76199)]
                .Value<double>();
            item.RotY = a[CXX.E(76208)]
                .Value<double>();
            item.RotZ = a[CXX.E(76217)]
                .Value<double>();
            item.ScaleX = a[CXX.E(74720)]
                .Value<double>();
            item.ScaleY = a[CXX.E(74733)]
                .Value<double>();
            item.ScaleZ = a[CXX.E(74746)]
                .Value<double>();
            return item;
        }

        /// <summary>
        /// Id is added as a Guid value, which JSON text shows as a string; ParseItem reads it back
        /// with Value&lt;string&gt; and Guid.Parse.
        /// </summary>
        private static object ItemToJson(ItemData a)
        {
            return new JObject
            {
                {
                    CXX.E(6643),
                    a.Id
                },
                {
                    CXX.E(1887),
                    a.Name
                },
                {
                    CXX.E(74440),
                    a.PosX
                },
                {
                    CXX.E(74449),
                    a.PosY
                },
                {
                    CXX.E(74458),
                    a.PosZ
                },
                {
                    CXX.E(76199),
                    a.RotX
                },
                {
                    CXX.E(76208),
                    a.RotY
                },
                {
                    CXX.E(76217),
                    a.RotZ
                },
                {
                    CXX.E(74720),
                    a.ScaleX
                },
                {
                    CXX.E(74733),
                    a.ScaleY
                },
                {
                    CXX.E(74746),
                    a.ScaleZ
                }
            };
        }

        /// <summary>
        /// Groups and Items must not be null here, because Select is called on both. Item ids are
        /// written with Guid.ToString, and these strings match the Id values in the top-level items
        /// array.
        /// </summary>
        private static object LayoutToJson(LayoutData a)
        {
            return new JObject
            {
                {
                    CXX.E(6643),
                    a.Id
                },
                {
                    CXX.E(1887),
                    a.Name
                },
                {
                    CXX.E(76137),
                    a.Image
                },
                {
                    CXX.E(76148),
                    a.ImageExtension
                },
                {
                    CXX.E(76175),
                    a.Width
                },
                {
                    CXX.E(76186),
                    a.Height
                },
                {
                    CXX.E(74440),
                    a.PosX
                },
                {
                    CXX.E(74449),
                    a.PosY
                },
                {
                    CXX.E(74458),
                    a.PosZ
                },
                {
                    CXX.E(76199),
                    a.RotX
                },
                {
                    CXX.E(76208),
                    a.RotY
                },
                {
                    CXX.E(76217),
                    a.RotZ
                },
                {
                    CXX.E(1874),
                    new JArray(a.Groups.Select(group => GroupToJson(group)).ToArray())
                },
                {
                    CXX.E(36696),
                    new JArray(a.Items.Select(id => id.ToString()).ToArray())
                }
            };
        }

        /// <summary>
        /// Writes a group's id, name and member element ids, using the same keys that ParseGroup
        /// reads.
        /// </summary>
        private static object GroupToJson(GroupData a)
        {
            return new JObject
            {
                {
                    CXX.E(6643),
                    a.Id
                },
                {
                    CXX.E(1887),
                    a.Name
                },
                {
                    CXX.E(36696),
                    new JArray(a.Items.Select(id => id.ToString()).ToArray())
                }
            };
        }

        /// <summary>
        /// One placed item: its position, rotation and scale, with the name taken from the item's
        /// device. Id is the value that layouts and groups list in their Items.
        /// </summary>
        private sealed class ItemData
        {
            public Guid   Id;
            public string Name;
            public double PosX;
            public double PosY;
            public double PosZ;
            public double RotZ;
            public double RotY;
            public double RotX;
            public double ScaleX;
            public double ScaleY;
            public double ScaleZ;
        }

        /// <summary>
        /// Groups and Items start as empty lists so that the Layout constructor can add to them
        /// directly.
        /// </summary>
        private sealed class LayoutData
        {
            public Guid         Id;
            public string       Name;
            public string       Image;
            public string       ImageExtension;
            public double        Width;
            public double        Height;
            public double        PosX;
            public double        PosY;
            public double        PosZ;
            public double        RotX;
            public double        RotY;
            public double        RotZ;
            public List<GroupData> Groups = new List<GroupData>();
            public List<Guid>   Items = new List<Guid>();
        }

        /// <summary>
        /// A non-wildcard layout group; Items holds the element Ids of its members.
        /// </summary>
        private sealed class GroupData
        {
            public Guid     Id;
            public string   Name;
            public List<Guid> Items = new List<Guid>();
        }
    }
}
