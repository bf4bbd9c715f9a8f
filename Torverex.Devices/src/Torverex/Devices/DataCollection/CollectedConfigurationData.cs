/*
 * Builds a snapshot of room layouts and device placements, either from live Layout objects or from
 * JSON, and writes it back out as compact JSON with the same keys, so the two constructors and
 * ToJsonString round-trip. The layout constructor turns each layout into one room holding its
 * background image, its named groups and its ungrouped devices. It also flattens every placed
 * device across all layouts into one shared device list. Rooms and groups refer to devices only by
 * Guid, so only the device list carries positions, rotations and scales. GetLayoutImageInfo
 * decodes the stored image and picks a file extension from its detected format.
 */
using Torverex.Devices.Arrangement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Torverex.Devices.DataCollection
{
    internal sealed class CollectedConfigurationData : CollectedData
    {
        /// <summary>
        /// Device entries from all rooms, in the order their layouts and elements were visited;
        /// rooms and groups point into this list by Guid.
        /// </summary>
        private readonly List<DeviceInfo> _devices = new List<DeviceInfo>();
        /// <summary>
        /// One entry per layout or per JSON room, in input order.
        /// </summary>
        private readonly List<RoomInfo> _rooms = new List<RoomInfo>();

        private class DeviceInfo
        {
            public Guid Id;
            public string Name;
            public double PosX, PosY, PosZ;
            public double RotZ, RotY, RotX;
            public double ScaleX, ScaleY, ScaleZ;
        }

        private class RoomInfo
        {
            public Guid Id;
            public string Name;
            public string Image;
            public string ImageFileName;
            public double Width, Height;
            public double PosX, PosY, PosZ;
            public double RotX, RotY, RotZ;
            public List<GroupInfo> Groups = new List<GroupInfo>();
            public List<Guid> Devices = new List<Guid>();
        }
        private class GroupInfo
        {
            public Guid Id;
            public string Name;
            public List<Guid> Devices = new List<Guid>();
        }

        public CollectedConfigurationData(IEnumerable<Layout> layouts)
            : base(CollectedDataType.Configuration)
        {
            foreach (var layout in layouts)
            {
                // Only the first image element of a layout becomes the room background; any other
                // image elements are ignored.
                LayoutImage layoutImage = layout.Elements.OfType<LayoutImage>().FirstOrDefault();
                string imageFilename = string.Empty;
                byte[] imageBytes = null;
                // valid is true only when the image decodes and has one of the recognized formats;
                // otherwise every geometry field below falls back to 0.
                bool valid = (layoutImage != null) && GetLayoutImageInfo(layoutImage, out imageFilename, out imageBytes);

                // Image is filled whenever Base64 decoding succeeded, even if the bytes then
                // failed to load as a picture, so a room can carry image data with zero width and
                // height.
                RoomInfo room =
                    new RoomInfo
                    {
                        Id = layout.ID,
                        Name = layout.Name,
                        Image = imageBytes == null ? string.Empty : Convert.ToBase64String(imageBytes),
                        ImageFileName = imageFilename,
                        Width = valid ? layoutImage.Width : 0,
                        Height = valid ? layoutImage.Height : 0,
                        PosX = valid ? layoutImage.PosX : 0,
                        PosY = valid ? layoutImage.PosY : 0,
                        PosZ = valid ? layoutImage.PosZ : 0,
                        RotX = valid ? layoutImage.RotX : 0,
                        RotY = valid ? layoutImage.RotY : 0,
                        RotZ = valid ? layoutImage.RotZ : 0,
                    };

                // Element indices that belong to some named group; the wildcard pass below needs
                // this set to be complete, which is why the two loops run in this order.
                HashSet<int> groupedDevices = new HashSet<int>();
                for (int i = 0; i < layout.Groups.Count; i++)
                {
                    var group = layout.Groups[i];
                    if (!group.IsWildcardGroup)
                    {
                        // Group items are indices into the layout's element list, mapped here to
                        // those elements' Ids.
                        GroupInfo groupInfo =
                            new GroupInfo
                            {
                                Name = group.Name,
                                Id = group.ID,
                                Devices = group.Items.Select<int, Guid>(item => group.Layout.Elements[item].Id).ToList()
                            };
                        room.Groups.Add(groupInfo);

                        for (int j = 0; j < group.Items.Count; j++)
                            groupedDevices.Add(group.Items[j]);
                    }
                }

                // Room-level devices are the wildcard members that no named group claimed, e.g.
                // named groups holding indices 0 and 2 and a wildcard holding 0 to 3 leave
                // elements 1 and 3 in room.Devices. With several wildcard groups, their leftovers
                // are appended in turn, so an index in two of them appears twice.
                for (int i = 0; i < layout.Groups.Count; i++)
                {
                    var group = layout.Groups[i];
                    if (group.IsWildcardGroup)
                    {
                        room.Devices.AddRange(
                            group.Items
                                .Where(index => !groupedDevices.Contains(index))
                                .Select<int, Guid>(item => group.Layout.Elements[item].Id));
                    }
                }

                // Every LayoutItem is recorded as a device whether or not a group lists it; other
                // element kinds, such as the image, fail the cast and are skipped.
                for (int i = 0; i < layout.Elements.Count; i++)
                {
                    LayoutItem item = layout.Elements[i] as LayoutItem;
                    if (item != null)
                    {
                        _devices.Add(
                            new DeviceInfo
                            {
                                Id = item.Id,
                                Name = item.Device.Name,
                                PosX = item.PosX,
                                PosY = item.PosY,
                                PosZ = item.PosZ,
                                RotX = item.RotX,
                                RotY = item.RotY,
                                RotZ = item.RotZ,
                                ScaleX = item.ScaleX,
                                ScaleY = item.ScaleY,
                                ScaleZ = item.ScaleZ
                            });
                    }
                }

                _rooms.Add(room);
            }
        }

        /// <summary>
        /// Reads the shape that ToJsonString writes. The scalar keys must be present, and ids must
        /// be valid Guid strings, or parsing throws; the type key is not read here.
        /// </summary>
        public CollectedConfigurationData(JObject json)
            : base(CollectedDataType.Configuration)
        {
            _rooms.AddRange(
                json["rooms"].Select<JToken, RoomInfo>(
                    (r) =>
                    {
                        // A missing groups or devices array leaves that list null rather than
                        // empty, because those reads are null-conditional.
                        RoomInfo room
                            = new RoomInfo
                            {
                                Id = Guid.Parse(r["id"].Value<string>()),
                                Name = r["name"].Value<string>(),
                                Image = r["image"].Value<string>(),
                                ImageFileName = r["imageFileName"].Value<string>(),
                                Width = r["width"].Value<double>(),
                                Height = r["height"].Value<double>(),
                                PosX = r["posX"].Value<double>(),
                                PosY = r["posY"].Value<double>(),
                                PosZ = r["posZ"].Value<double>(),
                                RotX = r["rotX"].Value<double>(),
                                RotY = r["rotY"].Value<double>(),
                                RotZ = r["rotZ"].Value<double>(),
                                Groups = r["groups"]?.Select(
                                    g => new GroupInfo
                                    {
                                        Name = g["name"].Value<string>(),
                                        Id = Guid.Parse(g["id"].Value<string>()),
                                        Devices = g["devices"]?.Select(id => Guid.Parse(id.Value<string>())).ToList()
                                    }).ToList(),
                                Devices = r["devices"]?.Select(id => Guid.Parse(id.Value<string>())).ToList(),
                            };
                        return room;
                    }));
            // Devices are read after rooms, and nothing checks that the Guids listed in rooms
            // match an entry here.
            _devices.AddRange(
                json["devices"].Select<JToken, DeviceInfo>(
                    (d) => new DeviceInfo
                    {
                        Id = Guid.Parse(d["id"].Value<string>()),
                        Name = d["name"].Value<string>(),
                        PosX = d["posX"].Value<double>(),
                        PosY = d["posY"].Value<double>(),
                        PosZ = d["posZ"].Value<double>(),
                        RotX = d["rotX"].Value<double>(),
                        RotY = d["rotY"].Value<double>(),
                        RotZ = d["rotZ"].Value<double>(),
                        ScaleX = d["scaleX"].Value<double>(),
                        ScaleY = d["scaleY"].Value<double>(),
                        ScaleZ = d["scaleZ"].Value<double>()
                    }));
        }

        /// <summary>
        /// No collection time is stored, so each read returns the current local clock time.
        /// </summary>
        public override DateTime Timestamp => DateTime.Now;

        /// <summary>
        /// Guid ids serialize as strings, which the JSON constructor parses back; Formatting.None
        /// yields a single-line string.
        /// </summary>
        public override string ToJsonString()
        {
            return new JObject
            {
                ["type"] = "Sympholight Configuration",
                ["devices"] = new JArray(_devices.Select(d => new JObject
                {
                    ["id"] = d.Id,
                    ["name"] = d.Name,
                    ["posX"] = d.PosX,
                    ["posY"] = d.PosY,
                    ["posZ"] = d.PosZ,
                    ["rotX"] = d.RotX,
                    ["rotY"] = d.RotY,
                    ["rotZ"] = d.RotZ,
                    ["scaleX"] = d.ScaleX,
                    ["scaleY"] = d.ScaleY,
                    ["scaleZ"] = d.ScaleZ
                }).ToArray()),
                ["rooms"] = new JArray(_rooms.Select(r => new JObject
                {
                    ["id"] = r.Id,
                    ["name"] = r.Name,
                    ["image"] = r.Image,
                    ["imageFileName"] = r.ImageFileName,
                    ["width"] = r.Width,
                    ["height"] = r.Height,
                    ["posX"] = r.PosX,
                    ["posY"] = r.PosY,
                    ["posZ"] = r.PosZ,
                    ["rotX"] = r.RotX,
                    ["rotY"] = r.RotY,
                    ["rotZ"] = r.RotZ,
                    ["groups"] = new JArray(r.Groups.Select(g => new JObject
                        {
                            ["id"] = g.Id,
                            ["name"] = g.Name,
                            ["devices"] = new JArray(g.Devices.Select(id => id.ToString()).ToArray())
                        }).ToArray()),
                    ["devices"] = new JArray(r.Devices.Select(id => id.ToString()).ToArray())
                }).ToArray())
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// Outputs are reset first so an early false return leaves an empty name; once Base64
        /// decoding succeeds, imageBytes stays set even if a later check returns false.
        /// </summary>
        private static bool GetLayoutImageInfo(LayoutImage layoutImage, out string fileName, out byte[] imageBytes)
        {
            fileName = string.Empty;
            imageBytes = null;

            if (layoutImage == null)
                return false;

            // An ImageSource that is missing or not Base64, or data that Image.FromStream cannot
            // read as an image, makes this return false.
            try
            {
                imageBytes = Convert.FromBase64String(layoutImage.ImageSource);
            }
            catch (FormatException) { return false; }
            catch (ArgumentException) { return false; }

            // The stream wraps the decoded bytes so that Image.FromStream can read the header,
            // which sets RawFormat.
            using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                Image image;
                try { image = Image.FromStream(ms); }
                catch (ArgumentException) { return false; }
                // The extension is appended to the layout image's Text, e.g. a Text of "floor"
                // with PNG data gives "floor.png"; a format outside the list returns false but
                // leaves fileName as the bare Text.
                fileName = layoutImage.Text;

                // ImageFormat.Equals compares the format Guids, so this matches the format
                // detected from the data even though RawFormat is a different object.
                if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Bmp))
                    fileName += ".bmp";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Emf))
                    fileName += ".emf";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Gif))
                    fileName += ".gif";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Icon))
                    fileName += ".ico";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Jpeg))
                    fileName += ".jpg";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Png))
                    fileName += ".png";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Tiff))
                    fileName += ".tiff";
                else if (Equals(image.RawFormat, System.Drawing.Imaging.ImageFormat.Wmf))
                    fileName += ".wmf";
                else return false;

                return true;
            }
        }
    }
}
