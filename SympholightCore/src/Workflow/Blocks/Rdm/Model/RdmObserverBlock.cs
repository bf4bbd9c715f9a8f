/*
 * Defines the static shape of the "Observe RDM" workflow block and the suggestion lists its
 * editors offer. The static constructor builds the block type from three fixed output ports and
 * two fixed properties. The factory methods build the per-attribute properties and ports on
 * demand, each keyed by a constant prefix plus a zero-based index and labelled by a suffix. The
 * auto-complete helpers read the layout model or the RDM runtime model to list layouts, supported
 * layout groups, parameter strings and attribute names. Apart from these immutable descriptors and
 * the set of supported function classes, no state is shared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Torverex.Base.Data;
using Torverex.Base.Utils;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.OldRenderEngine.Rendering.Faders;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    /// <summary>
    /// Static definition of the "Observe RDM" block: its fixed ports and properties, and factories
    /// for the numbered per-attribute properties and ports.
    /// </summary>
    internal static class RdmObserverBlock
    {
        #region public fields
        /// <summary>
        /// Assigned once, in the static constructor. Static field initializers run before the
        /// constructor body, so the descriptors it collects are already built when it is assigned.
        /// </summary>
        public static readonly IBlockType Type;
        #endregion public fields

        #region internal fields
        /// <summary>
        /// Layout groups are offered only when their function class is intensity, RGB or RGBW.
        /// </summary>
        internal static readonly HashSet<DeviceFunctionClass> SupportedLayoutGroupDeviceFunctionClasses = new HashSet<DeviceFunctionClass>
            {IntensityFaderFuncSpec.Class, RgbFaderFuncSpec.Class, RgbwFaderFuncSpec.Class};
        #endregion internal fields

        #region public constants

        /// <summary>
        /// Only the first character is used, as the separator when GetIdFromIdentifier reads the
        /// trailing number of an element identifier.
        /// </summary>
        public const string Splitter = " ";
        /// <summary>
        /// These prefixes end with a space and get the zero-based index appended, e.g. "IdParameter
        /// 0". Changing them changes the keys of the stored properties.
        /// </summary>
        public const string IdParameter = "IdParameter ";
        public const string IdAttribute = "IdAttribute ";
        public const string ValueSource = "ValueSource ";
        public const string MinCondition = "MinCondition ";
        public const string MaxCondition = "MaxCondition ";
        public const string ParameterText = "ParameterText ";
        /// <summary>
        /// Value, Underflow and Overflow are prefixes for port ids; the prefixes above them are
        /// keys of per-index properties.
        /// </summary>
        public const string Value = "Value ";
        public const string Underflow = "Underflow ";
        public const string Overflow = "Overflow ";

        #endregion public constants

        #region private constants

        private const string BlockConfigurationCategory = "Block Configuration ";
        private const string DeviceConfiguration = "Device Configuration";
        /// <summary>
        /// The default suffix starts with a space, so the categories get a double space, e.g.
        /// "Parameter Configuration  1". CreatePropertyParameterText builds the same text
        /// explicitly, so with default suffixes all parameter properties of one index share one
        /// category.
        /// </summary>
        private const string ParameterConfigurationCategory = "Parameter Configuration ";
        private const string ConditionConfigurationCategory = "Condition Configuration ";
        #endregion private constants

        /// <summary>
        /// A single shared instance serves as the default of both layout properties and as the
        /// first entry of both layout suggestion lists, so an unselected layout or group shows as
        /// "&lt;not set&gt;".
        /// </summary>
        public static readonly GuidDescriptionPair EmptyLayoutGuidPair = new GuidDescriptionPair(System.Guid.Empty, "<not set>");

        #region block property descriptors
        /// <summary>
        /// Starts at one attribute. Together with the target, it is one of only two properties
        /// registered on the block type.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyNumberOfParameters =
            new Int64BlockPropertyDescriptor(nameof(PropertyNumberOfParameters), "Number Of Attributes", 1,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The number of attributes, that can be configured.", BlockConfigurationCategory);

        /// <summary>
        /// Defaults to RdmObserverBlockTarget.Any.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<RdmObserverBlockTarget> PropertyTargetOfBlock =
            new EnumBlockPropertyDescriptor<RdmObserverBlockTarget>(nameof(PropertyTargetOfBlock), "Block Target",
                RdmObserverBlockTarget.Any, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The target of the block, which contains the RDM devices which will be observed.", BlockConfigurationCategory);

        public static readonly StringBlockPropertyDescriptor PropertyIdentifierOfSingleDevice =
            new StringBlockPropertyDescriptor(nameof(PropertyIdentifierOfSingleDevice), "Single Device Identifier", "<not set>",
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The identifier of the device to be monitored. Please use format ManufacturerId:DeviceId:SubDeviceIndex e.g.: 45a3:1234567:1", DeviceConfiguration);

        public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyIdentifierOfLayout =
            new GuidDescriptionPairBlockPropertyDescriptor(nameof(PropertyIdentifierOfLayout), "Layout", EmptyLayoutGuidPair,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The layout to be handled.", DeviceConfiguration);

        public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyIdentifierOfLayoutGroup =
            new GuidDescriptionPairBlockPropertyDescriptor(nameof(PropertyIdentifierOfLayoutGroup), "Layout Group", EmptyLayoutGuidPair,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The identifier of the layout group to be handled.", DeviceConfiguration);

        #endregion block property descriptors

        #region port descriptors

        /// <summary>
        /// This port, together with DeviceFound and DeviceLost, forms the fixed port set. The
        /// per-index Value, Underflow and Overflow ports are built by the factories further down.
        /// </summary>
        public static readonly StringPortDescriptor Source = new StringPortDescriptor("Source", "Source",
            PortDirection.Out, AllowedPortModes.Active, null, 1, 1);

        public static readonly EventOutPortDescriptor DeviceFound = new EventOutPortDescriptor("DeviceFound", "Device Found");

        public static readonly EventOutPortDescriptor DeviceLost = new EventOutPortDescriptor("DeviceLost", "Device Lost");

        #endregion port descriptors

        /// <summary>
        /// Only the target and the number of attributes are static properties. The device, layout
        /// and per-attribute properties and ports are created elsewhere by index.
        /// </summary>
        static RdmObserverBlock()
        {
            var portDescriptors = new IPortDescriptor[]
            {
                    Source,
                    DeviceFound,
                    DeviceLost
            };

            var blockPropertyDescriptors = new BlockPropertyDescriptor[]
            {
                PropertyTargetOfBlock,
                PropertyNumberOfParameters
            };

            // nameof makes the class name the type name, so renaming the class changes the block
            // type's identifier.
            Type = new BlockType(nameof(RdmObserverBlock), "Observe RDM", false, portDescriptors, blockPropertyDescriptors);
        }

        #region factoy methods

        /// <summary>
        /// The suggestion list is built from the given devices; with no deviceIds it is empty but
        /// free text is still allowed. The suffix defaults to the one-based index, e.g. index 0
        /// gives " 1".
        /// </summary>
        public static IDesignTimeBlockProperty CreatePropertyRdmParameter(int index, IDesignTimeBlock owner, RdmModelManager rdmModelManager, List<RdmIdentifier> deviceIds = null, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // The key takes the zero-based index and the label takes the suffix. Index 2 with no
            // suffix gives the key "IdParameter 2", the label "Parameter Identifier 3" and the
            // category "Parameter Configuration  3".
            var property = new StringBlockPropertyDescriptor(IdParameter + index, "Parameter Identifier" + nameSuffix,
                "<not set>", WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The identifier of the RDM parameter to be handled. Please insert the ParameterID defined in the RDM standard as hexadecimal value (e.g.: 0x0050). For parameters which can occur multiple times please also specify the index of the requested value as shown in the following example for the first  Sensor Value of a device: 0x0201:0",
                ParameterConfigurationCategory + nameSuffix).CreateDesignTimeInstance(owner) as StringDesignTimeBlockProperty;

            // The cast gives null if the descriptor makes a different property type; in that case
            // null is returned unchanged.
            if (property != null)
            {
                // Free text lets a pid that is not in the suggestion list still be typed. With
                // CanUnsetValue false, the value cannot be cleared back to unset.
                property.CanEditText = true;
                property.CanUnsetValue = false;
                // The suggestions are computed once, here, from the runtime model as it stands
                // when the property is created.
                property.SetAvailableValues(
                    GetAvailableParameterStrings(rdmModelManager, deviceIds));
            }

            return property;
        }

        public static IDesignTimeBlockProperty CreatePropertyParameterText(int index, IDesignTimeBlock owner, RdmModelManager rdmModelManager)
        {
            // The key uses the zero-based index and the label the one-based one. The category adds
            // a space, so it holds two spaces, e.g. "Parameter Configuration  1".
            var property = new StringBlockPropertyDescriptor(
                    ParameterText + index,
                    "Parameter Text " + (index + 1),
                    string.Empty,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The name which is displayed for the related ports.",
                    ParameterConfigurationCategory + " " + (index + 1))
                .CreateDesignTimeInstance(owner) as StringDesignTimeBlockProperty;

            if (property != null)
            {
                property.CanEditText = true;
                property.CanUnsetValue = false;
            }

            return property;
        }

        public static IDesignTimeBlockProperty CreatePropertyRdmAttribute(int index, IDesignTimeBlock owner, RdmModelManager rdmModelManager, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // Follows the same scheme as the parameter identifier. Index 0 gives the key
            // "IdAttribute 0" and the label "Attribute Identifier 1", in the same category as
            // parameter 1.
            var property = new StringBlockPropertyDescriptor(IdAttribute + index, "Attribute Identifier" + nameSuffix,
                    "<not set>", WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The identifier of the attribute. Please insert the name of the field which can be read in the RDM view of the setup tab.", ParameterConfigurationCategory + nameSuffix)
                .CreateDesignTimeInstance(owner) as StringDesignTimeBlockProperty;

            if (property != null)
            {
                property.CanEditText = true;
                property.CanUnsetValue = false;
                // Called without a parameter or device, this overload always returns an empty
                // list.
                property.SetAvailableValues(GetAvailableAttributeStrings(rdmModelManager));
            }

            return property;
        }

        public static IDesignTimeBlockProperty CreatePropertySourceOfValue(int index, IDesignTimeBlock owner, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // Defaults to RdmObserverValueSource.Change. The instance is returned without the
            // string cast, so no text-editing flags are set on it.
            var property = new EnumBlockPropertyDescriptor<RdmObserverValueSource>(ValueSource + index,
                "Source Of Value" + nameSuffix, RdmObserverValueSource.Change,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "A source of the value. Specifies the source of the value used for the group.",
                ParameterConfigurationCategory + nameSuffix)
                .CreateDesignTimeInstance(owner);

            return property;
        }

        public static IDesignTimeBlockProperty CreatePropertyMinCondition(int index, IDesignTimeBlock owner, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // The default is null, so a new attribute starts with no minimum. Minimum and maximum
            // go into a "Condition Configuration" category of their own for the index, separate
            // from the parameter category.
            var property = new NullableDoubleBlockPropertyDescriptor(MinCondition + index, "Minimum Value" + nameSuffix, null,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The defined minimum value. On falling below this value the underflow event is raised.", ConditionConfigurationCategory + nameSuffix)
                .CreateDesignTimeInstance(owner);

            return property;
        }

        public static IDesignTimeBlockProperty CreatePropertyMaxCondition(int index, IDesignTimeBlock owner, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // Mirrors the minimum: the default is null, the key is "MaxCondition " plus the index,
            // and the label takes the same suffix.
            var property = new NullableDoubleBlockPropertyDescriptor(MaxCondition + index, "Maximum Value" + nameSuffix, null,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The defined maximum value. On exceeding of this value the overflow event is raised.",
                    ConditionConfigurationCategory + nameSuffix)
                .CreateDesignTimeInstance(owner);

            return property;
        }

        #endregion factoy methods

        #region create dynamic ports

        /// <summary>
        /// The display name is also passed as the port description.
        /// </summary>
        public static IDesignTimePort CreateValuePort(int index, IDesignTimeBlock owner, string nameSuffix = null)
        {
            // The name is built by CreatePortDisplayName, so the port label and the text other
            // code gets from that method stay the same.
            var portDisplayName = CreatePortDisplayName(index, nameSuffix);
            var descriptor = new ObjectPortDescriptor(Value + index,
                portDisplayName, PortDirection.Out, AllowedPortModes.Active, portDisplayName, 1, 1);

            return descriptor.CreateDesignTimePort(owner);
        }

        /// <summary>
        /// Index 0 with no suffix gives "Value 1". A given suffix is appended exactly as passed,
        /// e.g. " Dimmer" gives "Value Dimmer".
        /// </summary>
        public static string CreatePortDisplayName(int index, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            return "Value" + nameSuffix;
        }

        public static IDesignTimePort CreateUnderflowPort(int index, IDesignTimeBlock owner, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // Underflow and overflow ports start hidden.
            IPortDescriptor pd = new EventOutPortDescriptor(Underflow + index, "Underflow" + nameSuffix);
            // The hidden attribute goes onto the descriptor before the design-time port is created
            // from it.
            pd.AddAttributes(new PortHiddenAttribute(true));

            return pd.CreateDesignTimePort(owner);
        }

        public static IDesignTimePort CreateOverflowPort(int index, IDesignTimeBlock owner, string nameSuffix = null)
        {
            if (nameSuffix == null)
            {
                nameSuffix = " " + (index + 1).ToString();
            }

            // Mirrors CreateUnderflowPort with the Overflow prefix. Index 0 gives the id "Overflow
            // 0" and the label "Overflow 1".
            IPortDescriptor pd = new EventOutPortDescriptor(Overflow + index, "Overflow" + nameSuffix);
            pd.AddAttributes(new PortHiddenAttribute(true));

            return pd.CreateDesignTimePort(owner);
        }

        #endregion create dynamic ports

        #region auto complete

        internal static IList<GuidDescriptionPair> GetAvailableLayouts(LayoutModel layoutModel)
        {
            // The "<not set>" entry always comes first, so the list is never empty.
            var layouts = new List<GuidDescriptionPair> { EmptyLayoutGuidPair };
            // The layouts keep the order of layoutModel.Layouts. layoutModel itself is
            // dereferenced without a null check.
            foreach (var layout in layoutModel.Layouts)
            {
                layouts.Add(new GuidDescriptionPair(layout.ID, layout.Name));
            }

            return layouts;
        }

        internal static IList<GuidDescriptionPair> GetAvailableLayoutGroups(Layout layout)
        {
            var guidDescriptionPairs = new List<GuidDescriptionPair>()
            {
                EmptyLayoutGuidPair
            };

            // A null layout gives only the "<not set>" entry.
            if (layout != null)
            {
                foreach (var group in layout.Groups)
                {
                    // Groups whose function class is not in
                    // SupportedLayoutGroupDeviceFunctionClasses are skipped, so the list holds
                    // only intensity, RGB and RGBW groups after the "<not set>" entry.
                    if (!SupportedLayoutGroupDeviceFunctionClasses.Contains(group.FunctionClass))
                    {
                        continue;
                    }

                    guidDescriptionPairs.Add(new GuidDescriptionPair(group.ID, group.Name));
                }
            }

            return guidDescriptionPairs;
        }

        /// <summary>
        /// Lists the parameters every given device supports, as display strings that
        /// RdmParameterIdWrapper.TryParse is later given in the attribute lookups. A null deviceIds
        /// list gives an empty result.
        /// </summary>
        internal static List<string> GetAvailableParameterStrings(RdmModelManager rdmModelManager, List<RdmIdentifier> deviceIds = null)
        {
            // A HashSet drops names reported by more than one device or element; the output order
            // is not defined.
            var parameterNames = new HashSet<string>();
            if (deviceIds != null)
            {
                for (int i = 0; i < deviceIds.Count; i++)
                {
                    // One identifier can match several topology elements, and each is searched.
                    var elements = rdmModelManager.RunTimeModel.FindTopologyElements(deviceIds[i]).ToList();
                    for (int j = 0; j < elements.Count; j++)
                    {
                        var element = elements[j];
                        // Each topology element is asked for its own supported pid list, so
                        // devices with different pid sets add different entries.
                        var supportedPidList = RdmModelHelper.GetSupportedParameterList(element, true, false);
                        for (int k = 0; k < supportedPidList.Count; k++)
                        {
                            // The raw pid is printed byte-reversed, while the description lookup
                            // below uses it as it is; both must stay as written to match the
                            // model.
                            var pid = (ushort)supportedPidList[k];
                            if (supportedPidList[k].IsWellKnownRdmParameterId())
                            {
                                // Well-known pids are named by the standard identifier table
                                // rather than by anything the device reports.
                                var parameterName = RdmStaticDefs.GetIdentifierByPid(supportedPidList[k]);
                                // Prefix parameters can occur more than once, so each occurrence
                                // is listed with its index, e.g. "... (0x0201:0)".
                                if (RdmStaticDefs.IsPrefixIdentifier(parameterName))
                                {
                                    // Every element whose identifier starts with the prefix counts
                                    // as one occurrence, and each one gets its own entry.
                                    var elementsOfParameter = element.GetElementsByPrefix(parameterName);
                                    foreach (var parameterElement in elementsOfParameter)
                                    {
                                        // The occurrence index is the trailing number of the
                                        // element identifier, read by GetIdFromIdentifier. An
                                        // identifier without a numeric tail shows the index as -1.
                                        parameterNames.Add(string.Format("{0} (0x{1:X4}:{2})",
                                            parameterElement.Identifier,
                                            ByteOrderExtension.ReverseBytes(pid),
                                            GetIdFromIdentifier(parameterElement.Identifier)));
                                    }
                                }
                                else
                                {
                                    parameterNames.Add(string.Format("{0} (0x{1:X4})", parameterName, ByteOrderExtension.ReverseBytes(pid)));
                                }
                            }
                            else
                            {
                                // The lookup key uses the pid unreversed, as four uppercase hex
                                // digits. A pid of 0x8001 is looked up as "ParameterDescription
                                // 8001" and printed as "(0x0180)". A pid without a description
                                // element adds nothing.
                                var descriptionElement =
                                    element.GetElement(string.Format("{0} {1:X4}", "ParameterDescription", pid));
                                if (descriptionElement != null)
                                {
                                    var description = descriptionElement.GetAttribute("Description") as RdmAttribute<string>;
                                    // A description element without a string Description attribute
                                    // still adds an entry with an empty name.
                                    parameterNames.Add(string.Format("{0} (0x{1:X4})", description?.Value, ByteOrderExtension.ReverseBytes(pid)));
                                }
                            }
                        }
                    }

                  
                }
            }

            return parameterNames.ToList();
        }

        /// <summary>
        /// Like the single-device overload below, but it searches every topology element matching
        /// every identifier in deviceIds and merges the attribute names. deviceIds is read without
        /// a null check.
        /// </summary>
        internal static List<string> GetAvailableAttributeStrings(RdmModelManager rdmModelManager, ReadOnlyCollection<RdmIdentifier> deviceIds, string parameterString)
        {
            var attributeNames = new HashSet<string>();

            // An unparsable parameter string gives an empty list, not an exception.
            if (!RdmParameterIdWrapper.TryParse(parameterString, out var parameterWrapper))
            {
                return new List<string>();
            }

            for (int i = 0; i < deviceIds.Count; i++)
            {
                // The matches are enumerated once, directly, without copying them into a list
                // first.
                var devices = rdmModelManager.RunTimeModel.FindTopologyElements(deviceIds[i]);
                foreach (var device in devices)
                {
                    // A prefix parameter is looked up by its full display name, which holds the
                    // occurrence; other parameters are looked up by the standard identifier for
                    // the pid.
                    var parameter = RdmStaticDefs.IsPrefixIdentifier(parameterWrapper.DisplayName)
                        ? device?.GetElement(parameterWrapper.DisplayName)
                        : device?.GetElement(RdmStaticDefs.GetIdentifierByPid(parameterWrapper.RdmParameterId));

                    // Missing or hidden parameters are skipped; hidden attributes are left out
                    // below.
                    if (parameter?.AttributesReadOnly == null || parameter.IsHiddenElement)
                    {
                        continue;
                    }

                    // Only visible attributes of a visible parameter are added. The HashSet drops
                    // names found on several devices.
                    foreach (var attributeElement in parameter.AttributesReadOnly?.Values)
                    {
                        if (!attributeElement.IsHiddenElement)
                        {
                            attributeNames.Add(attributeElement.Identifier);
                        }
                    }
                }
            }

            return attributeNames.ToList();
        }

        /// <summary>
        /// All four conditions must hold for any name to be returned. Any missing argument or
        /// failed parse gives an empty list, which is why the call in CreatePropertyRdmAttribute
        /// yields no suggestions.
        /// </summary>
        internal static List<string> GetAvailableAttributeStrings(RdmModelManager rdmModelManager, string parameterString = null, string deviceId = null)
        {
            if (parameterString != null && deviceId != null
                                        && RdmParameterIdWrapper.TryParse(parameterString, out var parameterWrapper)
                                        && RdmDeviceIdWrapper.TryParse(deviceId, out var deviceWrapper))
            {
                // Only the first matching topology element is checked.
                var device = rdmModelManager.RunTimeModel.FindTopologyElements(deviceWrapper.RdmIdentifier).FirstOrDefault();
                // Applies the same rule as the collection overload: a prefix parameter is looked
                // up by its display name, any other by the identifier for its pid.
                var parameter = device?.GetElement(RdmStaticDefs.IsPrefixIdentifier(parameterWrapper.DisplayName) ? parameterWrapper.DisplayName : RdmStaticDefs.GetIdentifierByPid(parameterWrapper.RdmParameterId));
              var attributeNames = new HashSet<string>();
                if (parameter?.AttributesReadOnly != null && !parameter.IsHiddenElement)
                {
                    foreach (var attributeElement in parameter.AttributesReadOnly?.Values)
                    {
                        if (!attributeElement.IsHiddenElement)
                        {
                            attributeNames.Add(attributeElement.Identifier);
                        }
                    }

                    // The early return happens only when a visible parameter with attributes was
                    // found. A missing or hidden parameter falls through to the empty list below.
                    return attributeNames.ToList();
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// Reads the decimal digits after the last space, e.g. "Sensor 3" gives 3. Returns -1 for
        /// null, empty or non-numeric tails, or when the identifier ends in a space.
        /// </summary>
        internal static int GetIdFromIdentifier(string identifier)
        {
            if (!string.IsNullOrEmpty(identifier))
            {
                int result;
                var idString = string.Empty;

                // The loop walks back from the end and prepends characters until it meets the
                // splitter. With no space at all, the whole identifier is parsed, so "42" gives
                // 42.
                for (var i = identifier.Length - 1; i >= 0; i--)
                {
                    if (identifier[i] == Splitter[0])
                    {
                        break;
                    }

                    idString = identifier[i] + idString;
                }

                // int.TryParse accepts a leading sign, so a tail of "-1" returns -1, the same as a
                // failed parse. A digit string beyond the int range fails and also gives -1.
                if (int.TryParse(idString, out result))
                {
                    return result;
                }
            }

            return -1;
        }

        #endregion auto complete
    }
}
