/*
 * Records undo/redo actions (added buses, layouts, layout groups, system devices, UI elements and
 * controllers) and saves them as XML together with a Guid-to-Guid map, SubstitutedIds.
 * UndoRedoItems collects non-empty items until it becomes a model loaded from file, after which
 * Add ignores new items. SubstitutedIds travels through XmlSubstitutedIds as line-based text built
 * by GuidDictToString and parsed back by StringToGuidDict. ImportFromFile can read the whole file
 * or only the Guid map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort.UndoRedo
{
    /// <summary>
    /// Base of each recorded action. IsEmpty lets UndoRedoItems.Add drop actions that carry no ids.
    /// </summary>
    public abstract class UndoRedoItem
    {
        public abstract bool IsEmpty();
    }

    /// <summary>
    /// XmlInclude lists the subclasses the serializer may meet in Items; an item type not listed
    /// here cannot be written or read.
    /// </summary>
    [XmlRoot("UndoRedo")]
    [XmlInclude(typeof(UndoRedoItem))]
    [XmlInclude(typeof(UrAddBusItem))]
    [XmlInclude(typeof(UrAddLayoutItem))]
    [XmlInclude(typeof(UrAddLayoutGroupItem))]
    [XmlInclude(typeof (UrAddSystemDeviceItem))]
    [XmlInclude(typeof(UrAddUiElementItem))]
    [XmlInclude(typeof(UrAddControllerItem))]
    [Serializable]
    public class UndoRedoItems
    {
        /// <summary>
        /// Set by ImportFromFile when the file exists; while it is true, Add ignores every item.
        /// This field is not serialized.
        /// </summary>
        [XmlIgnore]
        public bool IsFileSavedModel;

        /// <summary>
        /// Serialized only indirectly, through XmlSubstitutedIds.
        /// </summary>
        [XmlIgnore]
        public readonly Dictionary<Guid, Guid> SubstitutedIds = new Dictionary<Guid, Guid>();

        [XmlElement("UndoRedoItems")]
        public readonly List<UndoRedoItem> Items = new List<UndoRedoItem>(500);

        /// <summary>
        /// String proxy for SubstitutedIds: the getter formats the map, and the setter clears and
        /// refills the same dictionary instance.
        /// </summary>
        [XmlElement("SubstitutedIds")]
        public string XmlSubstitutedIds
        {
            get => GuidDictToString(SubstitutedIds);

            set => StringToGuidDict(value, SubstitutedIds);
        }

        /// <summary>
        /// An item is dropped silently when this is a file-loaded model, when the item is null, or
        /// when IsEmpty is true. Otherwise it is appended in call order.
        /// </summary>
        public void Add(UndoRedoItem item)
        {
            if (IsFileSavedModel)
                return;

            if (item == null)
                return;

            if (item.IsEmpty())
                return;

            Items.Add(item);
        }

        /// <summary>
        /// Leaves IsFileSavedModel unchanged, so a file-loaded model still rejects new items after
        /// clearing.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            SubstitutedIds.Clear();
        }

        /// <summary>
        /// Returns false only for null data or a blank file name. Any exception while creating or
        /// writing the file is printed to the console, and true is still returned. An existing file
        /// is overwritten.
        /// </summary>
        public static bool ExportToFile(UndoRedoItems exportData, string fileName)
        {
            if (exportData == null || string.IsNullOrWhiteSpace(fileName))
                return false;
            try
            {
                var serializer = new XmlSerializer(typeof(UndoRedoItems));
                TextWriter textWriter = new StreamWriter(fileName);
                serializer.Serialize(textWriter, exportData);
                textWriter.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return true;
        }

        /// <summary>
        /// A missing file gives a new, empty instance with IsFileSavedModel false, so Add still
        /// records items.
        /// </summary>
        public static UndoRedoItems ImportFromFile(string fileName, bool onlySubstitutedIds)
        {
            var exportData = new UndoRedoItems();

            if (!File.Exists(fileName))
            {
                exportData.IsFileSavedModel = false;
                return exportData;
            }

            // This flag is XmlIgnore'd, so it is set again on the instance Deserialize returns.
            exportData.IsFileSavedModel = true;

            XmlSerializer serializer = null;
            // With onlySubstitutedIds, an override ignores Items, so only the Guid map is read and
            // Items stays empty.
            if (onlySubstitutedIds)
            {
                var attrs = new XmlAttributeOverrides();
                attrs.Add(typeof(UndoRedoItems), "Items", new XmlAttributes { XmlIgnore = true, XmlElements = { new XmlElementAttribute("UndoRedoItems") } });
                serializer = new XmlSerializer(typeof(UndoRedoItems), attrs);
            }
            else
            {
                serializer = new XmlSerializer(typeof(UndoRedoItems));
            }

            // Errors opening or deserializing the file propagate to the caller.
            FileStream stream = new FileStream(fileName, FileMode.Open);
            exportData = (UndoRedoItems)serializer.Deserialize(stream);
            stream.Close();
            exportData.IsFileSavedModel = true;

            return exportData;
        }

        /// <summary>
        /// An empty dictionary yields an empty string.
        /// </summary>
        public static string GuidDictToString(Dictionary<Guid, Guid> guidDict)
        {
            var output = new System.Text.StringBuilder(64000);
            foreach (var pair in guidDict)
            {
                // Example line: "&lt;key guid&gt;#&lt;value guid&gt;\n"; Guid.ToString never
                // contains '#' or '\n', so splitting is unambiguous.
                output.Append(pair.Key + "#" + pair.Value + "\n");
            }
            return output.ToString();
        }

        /// <summary>
        /// Clears destDict first, then adds one pair per line. Lines without exactly two
        /// '#'-separated parts, or with unparsable Guids, are skipped. A key that appears twice
        /// makes Add throw ArgumentException.
        /// </summary>
        public static void StringToGuidDict(string srcDict, Dictionary<Guid, Guid> destDict)
        {
            destDict.Clear();
            // RemoveEmptyEntries drops the empty piece after the final "\n" as well as blank
            // lines.
            string[] srcGuids = srcDict.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var srcGuid in srcGuids)
            {
                // For "k#v" this gives two parts; "k#v#x" gives three, and that line is skipped.
                string[] ids = srcGuid.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                
                if (ids.Length == 2)
                {
                    if (Guid.TryParse(ids[0], out Guid key) && Guid.TryParse(ids[1], out Guid value))
                    {
                        destDict.Add(key, value);
                    }
                }
            }
        }
    }

    #region undo redo actions

    [XmlType("UrAddBusItem")]
    [Serializable]
    public class UrAddBusItem : UndoRedoItem
    {
        [XmlArray("BusIds")]
        public Guid[] BusIds;

        /// <summary>
        /// Parameterless constructor used by XmlSerializer. It starts with no ids, so IsEmpty stays
        /// true until BusIds is filled.
        /// </summary>
        public UrAddBusItem() : this(new Guid[0])
        {
        }
        /// <summary>
        /// Keeps the given array itself, not a copy.
        /// </summary>
        public UrAddBusItem(Guid[] busIds)
        {
            BusIds = busIds;
        }
        public override bool IsEmpty()
        {
            return BusIds.Length == 0;
        }
    }

    /// <summary>
    /// Records one added layout; the item is empty while LayoutId is Guid.Empty.
    /// </summary>
    public class UrAddLayoutItem : UndoRedoItem
    {
        [XmlAttribute("LayoutId")]
        public Guid LayoutId;

        public UrAddLayoutItem() : this(Guid.Empty)
        {
        }
        public UrAddLayoutItem(Guid layoutId)
        {
            LayoutId = layoutId;
        }
        public override bool IsEmpty()
        {
            return LayoutId == Guid.Empty;
        }
    }

    [XmlType("UrAddLayoutGroupItem")]
    [Serializable]
    public class UrAddLayoutGroupItem : UndoRedoItem
    {
        [XmlAttribute("LayoutId")]
        public Guid LayoutId;

        [XmlAttribute("LayoutGroupId")]
        public Guid LayoutGroupId;

        public UrAddLayoutGroupItem() : this(Guid.Empty, Guid.Empty)
        {
        }
        public UrAddLayoutGroupItem(Guid layoutId, Guid layoutGroupId)
        {
            LayoutId = layoutId;
            LayoutGroupId = layoutGroupId;
        }
        /// <summary>
        /// Empty when either Guid is Guid.Empty, so both ids are required.
        /// </summary>
        public override bool IsEmpty()
        {
            return LayoutId == Guid.Empty || LayoutGroupId == Guid.Empty;
        }
    }

    [XmlType("UrAddSystemDeviceItem")]
    [Serializable]
    public class UrAddSystemDeviceItem : UndoRedoItem
    {
        [XmlArray("SystemDeviceIds")]
        public List<Guid> SystemDeviceIds;
        public UrAddSystemDeviceItem() : this(new List<Guid>())
        {
        }
        public UrAddSystemDeviceItem(List<Guid> systemDeviceIds)
        {
            // Copies the list, so later changes to the caller's list do not affect this item.
            SystemDeviceIds = new List<Guid>(systemDeviceIds);
        }
        public override bool IsEmpty()
        {
            return SystemDeviceIds.Count == 0;
        }
    }

    [XmlType("UrAddUiElementItem")]
    [Serializable]
    public class UrAddUiElementItem : UndoRedoItem
    {
        [XmlArray("UiElementsIndices")]
        public int[] UiElementsIndices;
        public UrAddUiElementItem() : this(new int[0])
        {
        }

        /// <summary>
        /// Stores UI element indices rather than Guids, and keeps the array as passed.
        /// </summary>
        public UrAddUiElementItem(int[] uiElementsIndices)
        {
            UiElementsIndices = uiElementsIndices;
        }
        public override bool IsEmpty()
        {
            return UiElementsIndices.Length == 0;
        }
    }

    [XmlType("UrAddControllerItem")]
    [Serializable]
    public class UrAddControllerItem : UndoRedoItem
    {
        /// <summary>
        /// Written as the DeviceId attribute, so that name must stay the same for existing files to
        /// load.
        /// </summary>
        [XmlAttribute("DeviceId")]
        public Guid SystemDeviceId;
        public UrAddControllerItem() : this(Guid.Empty)
        {
        }

        public UrAddControllerItem(Guid systemDeviceId)
        {
            SystemDeviceId = systemDeviceId;
        }
        public override bool IsEmpty()
        {
            return SystemDeviceId == Guid.Empty;
        }
    }

    #endregion undo redo actions
}
