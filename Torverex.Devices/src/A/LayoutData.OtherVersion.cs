/*
 * QBK tracks managed interface entries for one bus interface type. It pairs each system device
 * that exposes a sole interface of that type with an entry, and later attaches or detaches a live
 * device on that entry. Each outcome is reported by appending the entry to the caller's added,
 * changed or removed lists. An entry leaves the list only once both its system device and its live
 * device are gone, in either order. DBK turns layouts, or a JSON object, into flat element
 * geometry plus per-layout image and group records, and writes them back as compact JSON under the
 * same keys the JSON constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DataCollection;
using Torverex.Contracts.Internal.Threading;

namespace A
{
    /// <summary>
    /// K, S and V first check the system device for a sole interface of busInterfaceType and return
    /// false when there is none, which leaves the device to other handlers; true means this handler
    /// dealt with it.
    /// </summary>
    internal sealed class QBK : HIP
    {
        private readonly IDevicesManager devicesManager;
        private readonly IBusInterfaceType busInterfaceType;
        private readonly ISynchronizationTarget synchronizationTarget;
        /// <summary>
        /// These three collections start empty, but P swaps in the caller's instances, after which
        /// every addition and removal made here is seen by the caller too.
        /// </summary>
        private List<EIP> interfaces = new List<EIP>();
        private Dictionary<ILiveDevice, EIP> interfacesByLiveDevice = new Dictionary<ILiveDevice, EIP>();
        /// <summary>
        /// FBK is the key comparer only for this initial dictionary; a dictionary passed to P keeps
        /// whatever comparer it was built with.
        /// </summary>
        private Dictionary<ISystemDevice, EIP> interfacesBySystemDevice = new Dictionary<ISystemDevice, EIP>(new FBK());
        /// <summary>
        /// Live devices attached through S. J acts only on devices listed here, and P does not
        /// replace this list.
        /// </summary>
        private readonly List<ILiveDevice> connectedLiveDevices = new List<ILiveDevice>();
        public QBK(IDevicesManager devicesManager, IBusInterfaceType busInterfaceType, ISynchronizationTarget synchronizationTarget)
        {
            this.devicesManager = devicesManager;
            this.busInterfaceType = busInterfaceType;
            this.synchronizationTarget = synchronizationTarget;
        }
        /// <summary>
        /// Only the three interface collections are taken; the device list and both device
        /// dictionaries are ignored. Handlers called before P work on the private empty collections
        /// instead.
        /// </summary>
        public void P(List<EIP> interfaces, Dictionary<ILiveDevice, EIP> interfacesByLiveDevice, Dictionary<ISystemDevice, EIP> interfacesBySystemDevice, List<NIP> devices, Dictionary<ILiveDevice, NIP> devicesByLiveDevice, Dictionary<ISystemDevice, NIP> devicesBySystemDevice)
        {
            this.interfaces = interfaces;
            this.interfacesByLiveDevice = interfacesByLiveDevice;
            this.interfacesBySystemDevice = interfacesBySystemDevice;
        }
        /// <summary>
        /// Registers a system device. An existing entry from the system-device map is reused;
        /// otherwise a new WBK entry is created, appended, the list re-sorted and the entry mapped.
        /// The entry goes to addedInterfaces if it has no live device yet, and to changedInterfaces
        /// if one is already attached. For example, a second K for a device whose entry already has
        /// a live device reports changed. The removed and replaced lists are not touched.
        /// </summary>
        public bool K(ISystemDevice systemDevice, List<NIP> addedInterfaces, List<NIP> changedInterfaces, List<NIP> removedInterfaces, List<NIP> replacedInterfaces)
        {
            bool handled = false;
            if (systemDevice.FindSoleInterface(this.busInterfaceType) != null)
            {
                EIP entry = this.FindInterface(systemDevice);
                if (entry == null)
                {
                    entry = new WBK((GIP)this.devicesManager, systemDevice, this.synchronizationTarget);
                    this.interfaces.Add(entry);
                    // Re-sorting after each insert keeps the list in the order defined by the
                    // entries' own comparison.
                    this.interfaces.Sort();
                    this.interfacesBySystemDevice.Add(systemDevice, entry);
                }
                if (((NIP)entry).LiveDevice == null)
                {
                    addedInterfaces.Add((NIP)entry);
                }
                else
                {
                    changedInterfaces.Add((NIP)entry);
                }
                handled = true;
            }
            return handled;
        }
        /// <summary>
        /// Returns false with a null output, so this handler never creates a system device for a
        /// live device.
        /// </summary>
        public bool W(ILiveDevice liveDevice, ISystemDeviceType systemDeviceType, List<NIP> addedInterfaces, List<NIP> changedInterfaces, List<NIP> removedInterfaces, List<NIP> replacedInterfaces, out ISystemDevice createdSystemDevice)
        {
            createdSystemDevice = null;
            return false;
        }
        /// <summary>
        /// Attaches a live device to the entry K made for the same system device. The search walks
        /// the list by reference identity rather than using the map, and the match is cast to WBK.
        /// With no match it throws instead of returning false, so K must have run for that system
        /// device first.
        /// </summary>
        public bool S(ILiveDevice liveDevice, ISystemDevice systemDevice, List<NIP> addedInterfaces, List<NIP> changedInterfaces, List<NIP> removedInterfaces, List<NIP> replacedInterfaces)
        {
            if (systemDevice.FindSoleInterface(this.busInterfaceType) == null)
            {
                return false;
            }
            EIP entry = null;
            for (int i = 0; i < this.interfaces.Count; i++)
            {
                IManagedInterface managedInterface = this.interfaces[i];
                if ((object)((IManagedDevice)managedInterface).SystemDevice == (object)systemDevice)
                {
                    entry = (WBK)managedInterface;
                    break;
                }
            }
            if (entry != null)
            {
                ((NIP)entry).LiveDevice = liveDevice;
                // Dictionary.Add throws ArgumentException if this live device is already mapped,
                // so the same live device cannot be attached twice.
                this.interfacesByLiveDevice.Add(liveDevice, entry);
                this.connectedLiveDevices.Add(liveDevice);
                changedInterfaces.Add((NIP)entry);
            }
            else
            {
                throw new InvalidOperationException(HKK.P(70138));
            }
            return true;
        }
        /// <summary>
        /// Detaches a system device. The map entry is dropped in every handled case. An entry still
        /// holding a live device stays in the list with SystemDevice cleared and is reported
        /// changed; otherwise it leaves the list and is reported removed. Returns false when the
        /// device lacks the bus interface or was never registered.
        /// </summary>
        public bool V(ISystemDevice systemDevice, List<NIP> removedInterfaces, List<NIP> changedInterfaces, List<NIP> addedInterfaces, List<NIP> replacedInterfaces)
        {
            if (systemDevice.FindSoleInterface(this.busInterfaceType) == null)
            {
                return false;
            }
            EIP entry = this.FindInterface(systemDevice);
            if (entry == null)
            {
                return false;
            }
            this.interfacesBySystemDevice.Remove(systemDevice);
            if (((NIP)entry).LiveDevice != null)
            {
                ((NIP)entry).SystemDevice = null;
                changedInterfaces.Add((NIP)entry);
            }
            else
            {
                this.interfaces.Remove(entry);
                removedInterfaces.Add((NIP)entry);
            }
            return true;
        }
        /// <summary>
        /// Reverses S. Only live devices recorded by S and still mapped are handled; any other live
        /// device returns false. After the live device is unlinked, the entry is dropped if V
        /// already cleared its system device; otherwise it keeps the system device and only loses
        /// the live device. Example: V then J removes the entry here, while J then V removes it in
        /// V.
        /// </summary>
        public bool J(ILiveDevice liveDevice, List<NIP> removedInterfaces, List<NIP> changedInterfaces, List<NIP> addedInterfaces, List<NIP> replacedInterfaces)
        {
            EIP entry;
            if (this.connectedLiveDevices.Contains(liveDevice) && this.interfacesByLiveDevice.TryGetValue(liveDevice, out entry))
            {
                this.connectedLiveDevices.Remove(liveDevice);
                // Runs before the entry is updated, so the live device is unlinked from its system
                // device and, for live interfaces, loses its endpoints even when the entry stays.
                liveDevice.RemoveSystemDevice();
                (liveDevice as ILiveInterface)?.DisconnectEndpoints();
                if (((NIP)entry).SystemDevice == null)
                {
                    this.interfaces.Remove(entry);
                    this.interfacesByLiveDevice.Remove(liveDevice);
                    removedInterfaces.Add((NIP)entry);
                }
                else
                {
                    ((WBK)entry).LiveDevice = null;
                    this.interfacesByLiveDevice.Remove(liveDevice);
                    changedInterfaces.Add((NIP)entry);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// U, O, F, M, Q and H return false, null or an empty nullable, so this handler claims no
        /// attribute accessor, keeps no state and gives no answer for a system device.
        /// </summary>
        public bool U(IAttributeAccessorBase attributeAccessor)
        {
            return false;
        }
        public bool O(IAttributeAccessorBase attributeAccessor, List<NIP> addedInterfaces, List<NIP> changedInterfaces, List<NIP> removedInterfaces, List<NIP> replacedInterfaces, List<NIP> addedDevices, List<NIP> removedDevices)
        {
            return false;
        }
        public bool F(NIP managedInterface, ISystemDevice systemDevice)
        {
            return false;
        }
        public bool M(ISystemDevice systemDevice, out object state)
        {
            state = null;
            return false;
        }
        public IAttributeAccessorBase Q(ISystemDevice systemDevice)
        {
            return null;
        }
        public bool? H(ISystemDevice systemDevice)
        {
            return default(bool?);
        }
        /// <summary>
        /// Map lookup only; returns null when the system device has no entry, whereas S searches
        /// the list itself.
        /// </summary>
        private EIP FindInterface(ISystemDevice systemDevice)
        {
            EIP entry;
            this.interfacesBySystemDevice.TryGetValue(systemDevice, out entry);
            return entry;
        }
    }
    /// <summary>
    /// K is filled from HKK.P during type initialization.
    /// </summary>
    internal sealed class HBK
    {
        public static readonly string P = "";

        public static readonly string K = HKK.P(48808);
    }
    /// <summary>
    /// Configuration-type collected data. elements is one flat list across all layouts, while each
    /// layout keeps its own image, group and ungrouped-id record.
    /// </summary>
    internal sealed class DBK : CollectedData
    {
        private readonly List<ElementGeometry> elements = new List<ElementGeometry>();
        private readonly List<LayoutData> layouts = new List<LayoutData>();

        public DBK(IEnumerable<Layout> a)
            : base(CollectedDataType.Configuration)
        {
            foreach (Layout current in a)
            {
                // Only the first image element of a layout is used; any further LayoutImage
                // elements are ignored.
                LayoutImage layoutImage = (from element in current.Elements.OfType<LayoutImage>()
                                           select element).FirstOrDefault<LayoutImage>();
                string imageName = string.Empty;
                byte[] imageData = null;
                // TryReadImage runs only when an image exists. For an unlisted format it returns
                // false but still fills imageData and imageName, so the Base64 data and name are
                // kept while every image size, position and rotation below is 0. Bad Base64 or
                // non-image bytes throw out of the constructor.
                bool hasImage = layoutImage != null && TryReadImage(layoutImage, out imageName, out imageData);
                LayoutData layoutData = new LayoutData();
                layoutData.Id = current.ID;
                layoutData.Name = current.Name;
                // The decoded bytes are re-encoded to Base64 here, or an empty string is stored
                // when there is no image.
                layoutData.ImageData = ((imageData == null) ? string.Empty : Convert.ToBase64String(imageData));
                layoutData.ImageName = imageName;
                layoutData.ImageWidth = (hasImage ? layoutImage.Width : 0.0);
                layoutData.ImageHeight = (hasImage ? layoutImage.Height : 0.0);
                layoutData.ImagePosX = (hasImage ? layoutImage.PosX : 0.0);
                layoutData.ImagePosY = (hasImage ? layoutImage.PosY : 0.0);
                layoutData.ImagePosZ = (hasImage ? layoutImage.PosZ : 0.0);
                layoutData.ImageRotX = (hasImage ? layoutImage.RotX : 0.0);
                layoutData.ImageRotY = (hasImage ? layoutImage.RotY : 0.0);
                layoutData.ImageRotZ = (hasImage ? layoutImage.RotZ : 0.0);
                // Indices of elements in any named group. The first pass fills this set and the
                // second reads it, so a wildcard group may appear anywhere in Groups.
                HashSet<int> groupedItems = new HashSet<int>();
                for (int i = 0; i < current.Groups.Count; i++)
                {
                    LayoutGroup layoutGroup = current.Groups[i];
                    if (!layoutGroup.IsWildcardGroup)
                    {
                        GroupData groupData = new GroupData();
                        groupData.Name = layoutGroup.Name;
                        groupData.Id = layoutGroup.ID;
                        // Group items are indices into the layout's element list and are mapped
                        // here to element ids.
                        groupData.ElementIds = (from index in layoutGroup.Items
                                                select layoutGroup.Layout.Elements[index].Id).ToList<Guid>();
                        layoutData.Groups.Add(groupData);
                        for (int j = 0; j < layoutGroup.Items.Count; j++)
                        {
                            groupedItems.Add(layoutGroup.Items[j]);
                        }
                    }
                }
                for (int k = 0; k < current.Groups.Count; k++)
                {
                    LayoutGroup wildcardGroup = current.Groups[k];
                    if (wildcardGroup.IsWildcardGroup)
                    {
                        // Only wildcard items outside every named group count as ungrouped.
                        // Example: named group items {0, 2} and wildcard items {0, 1, 2, 3} give
                        // the ids of elements 1 and 3.
                        layoutData.UngroupedElementIds.AddRange(from index in wildcardGroup.Items
                                                                where !groupedItems.Contains(index)
                                                                select wildcardGroup.Layout.Elements[index].Id);
                    }
                }
                for (int l = 0; l < current.Elements.Count; l++)
                {
                    // Only LayoutItem elements carry geometry; images and other elements are
                    // skipped. Each item's name comes from its device through IAttributedElement.
                    LayoutItem layoutItem = current.Elements[l] as LayoutItem;
                    if (layoutItem != null)
                    {
                        ElementGeometry geometry = new ElementGeometry();
                        geometry.Id = layoutItem.Id;
                        geometry.Name = ((IAttributedElement)layoutItem.Device).Name;
                        geometry.PosX = layoutItem.PosX;
                        geometry.PosY = layoutItem.PosY;
                        geometry.PosZ = layoutItem.PosZ;
                        geometry.RotX = layoutItem.RotX;
                        geometry.RotY = layoutItem.RotY;
                        geometry.RotZ = layoutItem.RotZ;
                        geometry.ScaleX = layoutItem.ScaleX;
                        geometry.ScaleY = layoutItem.ScaleY;
                        geometry.ScaleZ = layoutItem.ScaleZ;
                        this.elements.Add(geometry);
                    }
                }
                this.layouts.Add(layoutData);
            }
        }

        public DBK(JObject a)
            : base(CollectedDataType.Configuration)
        {
            // Rebuilds the same records from JSON in the shape ToJsonString writes. Ids go through
            // Guid.Parse, which throws FormatException on a malformed id. An absent group or id
            // array gives null instead of an empty list.
            this.layouts.AddRange(from JToken token in a[HKK.P(70396)]
                                  select new LayoutData
                                  {
                                      Id = Guid.Parse(token[HKK.P(6586)].Value<string>()),
                                      Name = token[HKK.P(1830)].Value<string>(),
                                      ImageData = token[HKK.P(76039)].Value<string>(),
                                      ImageName = token[HKK.P(76050)].Value<string>(),
                                      ImageWidth = token[HKK.P(76077)].Value<double>(),
                                      ImageHeight = token[HKK.P(76088)].Value<double>(),
                                      ImagePosX = token[HKK.P(74342)].Value<double>(),
                                      ImagePosY = token[HKK.P(74351)].Value<double>(),
                                      ImagePosZ = token[HKK.P(74360)].Value<double>(),
                                      ImageRotX = token[HKK.P(76101)].Value<double>(),
                                      ImageRotY = token[HKK.P(76110)].Value<double>(),
                                      ImageRotZ = token[HKK.P(76119)].Value<double>(),
                                      Groups = token[HKK.P(1817)] == null ? null : (from JToken groupToken in token[HKK.P(1817)]
                                                                                    select new GroupData
                                      {
                                          Name = groupToken[HKK.P(1830)].Value<string>(),
                                          Id = Guid.Parse(groupToken[HKK.P(6586)].Value<string>()),
                                          ElementIds = groupToken[HKK.P(36639)] == null ? null : (from JToken idToken in groupToken[HKK.P(36639)]
                                                                                                  select Guid.Parse(idToken.Value<string>())).ToList()
                                      }).ToList(),
                                      UngroupedElementIds = token[HKK.P(36639)] == null ? null : (from JToken idToken in token[HKK.P(36639)]
                                                                                                  select Guid.Parse(idToken.Value<string>())).ToList()
                                  });
            // The root element array uses the same key as each layout's and group's id lists, but
            // here it holds geometry objects rather than id strings.
            this.elements.AddRange(from JToken token in a[HKK.P(36639)]
                                   select new ElementGeometry
                                   {
                                       Id = Guid.Parse(token[HKK.P(6586)].Value<string>()),
                                       Name = token[HKK.P(1830)].Value<string>(),
                                       PosX = token[HKK.P(74342)].Value<double>(),
                                       PosY = token[HKK.P(74351)].Value<double>(),
                                       PosZ = token[HKK.P(74360)].Value<double>(),
                                       RotX = token[HKK.P(76101)].Value<double>(),
                                       RotY = token[HKK.P(76110)].Value<double>(),
                                       RotZ = token[HKK.P(76119)].Value<double>(),
                                       ScaleX = token[HKK.P(74622)].Value<double>(),
                                       ScaleY = token[HKK.P(74635)].Value<double>(),
                                       ScaleZ = token[HKK.P(74648)].Value<double>()
                                   });
        }

        /// <summary>
        /// Returns the local clock at each read rather than the time the data was built, so two
        /// reads can differ.
        /// </summary>
        public override DateTime Timestamp
        {
            get
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Decodes the Base64 ImageSource and loads it with System.Drawing only to learn its
        /// format, then appends that format's suffix to the image's Text. The outputs are set
        /// before the format checks, so a false return for an unlisted format still leaves the
        /// bytes and the unsuffixed name set. Only a null image leaves them empty.
        /// </summary>
        private static bool TryReadImage(LayoutImage layoutImage, out string imageName, out byte[] imageData)
        {
            imageName = string.Empty;
            imageData = null;
            if (layoutImage == null)
            {
                return false;
            }
            imageData = Convert.FromBase64String(layoutImage.ImageSource);
            // The stream lives only for this block, and the format is read inside it.
            using (MemoryStream memoryStream = new MemoryStream(imageData, 0, imageData.Length))
            {
                Image image = Image.FromStream(memoryStream);
                imageName = layoutImage.Text;
                // ImageFormat.Equals compares format Guids, so each listed format gets its own
                // suffix from HKK.P. Checks run in order and the first match returns.
                if (object.Equals(image.RawFormat, ImageFormat.Bmp))
                {
                    imageName += HKK.P(70407);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Emf))
                {
                    imageName += HKK.P(70416);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Gif))
                {
                    imageName += HKK.P(70425);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Icon))
                {
                    imageName += HKK.P(70434);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Jpeg))
                {
                    imageName += HKK.P(70443);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Png))
                {
                    imageName += HKK.P(70452);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Tiff))
                {
                    imageName += HKK.P(70461);
                    return true;
                }
                if (object.Equals(image.RawFormat, ImageFormat.Wmf))
                {
                    imageName += HKK.P(70472);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Writes a root object with a fixed marker entry, an array of element geometry and an
        /// array of layouts with nested groups, as compact single-line JSON. The keys match those
        /// the JObject constructor reads, so the output can be read back.
        /// </summary>
        public override string ToJsonString()
        {
            return new JObject { [HKK.P(36127)] = HKK.P(70345), [HKK.P(36639)] = new JArray((from ElementGeometry geometry in this.elements
                                                                                              select new JObject {
                                      // Ids are stored here as Guid values, while the id lists
                                      // below use ToString; Guid.Parse on read accepts the text of
                                      // either.
                                      [HKK.P(6586)] = geometry.Id,
                                      [HKK.P(1830)] = geometry.Name,
                                      [HKK.P(74342)] = geometry.PosX,
                                      [HKK.P(74351)] = geometry.PosY,
                                      [HKK.P(74360)] = geometry.PosZ,
                                      [HKK.P(76101)] = geometry.RotX,
                                      [HKK.P(76110)] = geometry.RotY,
                                      [HKK.P(76119)] = geometry.RotZ,
                                      [HKK.P(74622)] = geometry.ScaleX,
                                      [HKK.P(74635)] = geometry.ScaleY,
                                      [HKK.P(74648)] = geometry.ScaleZ
                                  }).ToArray<object>()), [HKK.P(70396)] = new JArray((from LayoutData current in this.layouts
                                                                                         select new JObject {
                                      [HKK.P(6586)] = current.Id,
                                      [HKK.P(1830)] = current.Name,
                                      [HKK.P(76039)] = current.ImageData,
                                      [HKK.P(76050)] = current.ImageName,
                                      [HKK.P(76077)] = current.ImageWidth,
                                      [HKK.P(76088)] = current.ImageHeight,
                                      [HKK.P(74342)] = current.ImagePosX,
                                      [HKK.P(74351)] = current.ImagePosY,
                                      [HKK.P(74360)] = current.ImagePosZ,
                                      [HKK.P(76101)] = current.ImageRotX,
                                      [HKK.P(76110)] = current.ImageRotY,
                                      [HKK.P(76119)] = current.ImageRotZ,
                                      [HKK.P(1817)] = new JArray((from GroupData groupData in current.Groups
                                                                  select new JObject {
                                          [HKK.P(6586)] = groupData.Id,
                                          [HKK.P(1830)] = groupData.Name,
                                          [HKK.P(36639)] = new JArray((from id in groupData.ElementIds
                                                                       select id.ToString()).ToArray<object>())
                                      }).ToArray<object>()),
                                      [HKK.P(36639)] = new JArray((from id in current.UngroupedElementIds
                                                                   select id.ToString()).ToArray<object>())
                                  }).ToArray<object>()) }.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]);
        }

        /// <summary>
        /// Geometry of one layout item, keyed by its element id; the JSON names each value, so
        /// field order has no effect.
        /// </summary>
        private sealed class ElementGeometry
        {
            public Guid Id;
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
        /// Groups and UngroupedElementIds start as empty lists, so the layout constructor can add
        /// to them directly.
        /// </summary>
        private sealed class LayoutData
        {
            public Guid Id;
            public string Name;
            public string ImageData;
            public string ImageName;
            public double ImageWidth;
            public double ImageHeight;
            public double ImagePosX;
            public double ImagePosY;
            public double ImagePosZ;
            public double ImageRotX;
            public double ImageRotY;
            public double ImageRotZ;
            public List<GroupData> Groups = new List<GroupData>();
            public List<Guid> UngroupedElementIds = new List<Guid>();
        }

        /// <summary>
        /// A named group holding its element ids in the order of the group's items.
        /// </summary>
        private sealed class GroupData
        {
            public Guid Id;
            public string Name;
            public List<Guid> ElementIds = new List<Guid>();
        }
    }
}
