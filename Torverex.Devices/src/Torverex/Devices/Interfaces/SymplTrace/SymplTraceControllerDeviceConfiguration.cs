/*
 * Holds the controller's settings as registered property descriptors and converts them to and from
 * the JSON configuration objects exchanged with the device through its parent connection. The
 * constructor registers the descriptors. It then builds a map from group keys to arrays of tuples,
 * each pairing a JSON field name, a descriptor, a setter that parses the device's text form, and a
 * getter that produces the outgoing JToken. HandleDeviceMessage uses the setters to apply incoming
 * configuration. StartSaveConfiguration collects dirty properties, widens them to whole non-empty
 * groups, and sends the getters' values as one object. Writing requires both an attached
 * connection and full access, and granting access requests a fresh configuration.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using Torverex.Contracts.Internal.Devices;

    using Torverex.Base.Devices;

    using global::log4net;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The implementation of <see cref="SymplTraceController"/>'s device configuration.
    /// </summary>
    public sealed class SymplTraceControllerDeviceConfiguration : DeviceConfiguration
    {
        #region static

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the IdentifierProperty property.
        /// </summary>
        /// <remarks>Provisioned by SCS.  Read-only.</remarks>
        public static readonly PropertyDescriptor<string> IdentifierProperty = new PropertyDescriptor<string>(A.LFD.K(32564), PropertyAccess.Read, false, A.LFD.K(32585), null);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the <see cref="ReachableAddressProperty"/> property.
        /// </summary>
        /// <remarks>Read-only.</remarks>
        public static readonly PropertyDescriptor<IPAddress> ReachableAddressProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(32658), PropertyAccess.Read, false, A.LFD.K(32699));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the VersionProperty property.
        /// </summary>
        /// <remarks>Read-only.</remarks>
        public static readonly PropertyDescriptor<string> VersionProperty = new PropertyDescriptor<string>(A.LFD.K(32802), PropertyAccess.Read, false, A.LFD.K(32819), null);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EthernetEnableDhcpClientProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<bool> EthernetEnableDhcpClientProperty = new PropertyDescriptor<bool>(A.LFD.K(32910), PropertyAccess.ReadWrite, false, A.LFD.K(32965));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EthernetIpAddressProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<IPAddress> EthernetIpAddressProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(33078), PropertyAccess.ReadWrite, false, A.LFD.K(33117));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EthernetSubnetMaskProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<IPAddress> EthernetSubnetMaskProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(33236), PropertyAccess.ReadWrite, false, A.LFD.K(33277));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EthernetGatewayIpAddressProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<IPAddress> EthernetGatewayIpAddressProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(33398), PropertyAccess.ReadWrite, false, A.LFD.K(33437));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the WifiEnableDhcpClientProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<bool> WifiEnableDhcpClientProperty = new PropertyDescriptor<bool>(A.LFD.K(33573), PropertyAccess.ReadWrite, false, A.LFD.K(33620));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the WifiIpAddressProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<IPAddress> WifiIpAddressProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(33747), PropertyAccess.ReadWrite, false, A.LFD.K(33778));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the WifiSubnetMaskProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<IPAddress> WifiSubnetMaskProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(33912), PropertyAccess.ReadWrite, false, A.LFD.K(33945));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the WifiGatewayIpAddressProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<IPAddress> WifiGatewayIpAddressProperty = new PropertyDescriptor<IPAddress>(A.LFD.K(34081), PropertyAccess.ReadWrite, false, A.LFD.K(34112));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the WifiSsidProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<string> WifiSsidProperty = new PropertyDescriptor<string>(A.LFD.K(34262), PropertyAccess.ReadWrite, false, A.LFD.K(34281));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the WifiPasswordProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<string> WifiPasswordProperty = new PropertyDescriptor<string>(A.LFD.K(34413), PropertyAccess.ReadWrite, false, A.LFD.K(34440));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EnableAssetTrackingProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<bool> EnableAssetTrackingProperty = new PropertyDescriptor<bool>(A.LFD.K(34580), PropertyAccess.ReadWrite, false, A.LFD.K(34623));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the SystemTimeProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<string> SystemTimeProperty = new PropertyDescriptor<string>(A.LFD.K(34734), PropertyAccess.ReadWrite, false, A.LFD.K(34757));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the DaliDimmingCurveProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<SymplTraceDaliDimmingCurve> DaliDimmingCurveProperty = new PropertyDescriptor<SymplTraceDaliDimmingCurve>(A.LFD.K(34872), PropertyAccess.ReadWrite, false, A.LFD.K(34909), SymplTraceDaliDimmingCurve.Linear);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the DaliMinLevelProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<int> DaliMinLevelProperty = new IntPropertyDescriptor(A.LFD.K(35095), PropertyAccess.ReadWrite, false, A.LFD.K(35148), 0, 1, 254);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the RelayBehaviorProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<SymplTraceRelayBehavior> RelayBehaviorProperty = new PropertyDescriptor<SymplTraceRelayBehavior>(A.LFD.K(35290), PropertyAccess.ReadWrite, false, A.LFD.K(35319), SymplTraceRelayBehavior.ClosedOnMotion);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EnableLightControlProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<bool> EnableLightControlProperty = new PropertyDescriptor<bool>(A.LFD.K(35471), PropertyAccess.ReadWrite, false, A.LFD.K(35512));

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the LightControlIntensityOnProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<double> LightControlIntensityOnProperty = new DoublePropertyDescriptor(A.LFD.K(35605), PropertyAccess.ReadWrite, false, A.LFD.K(35642), 0d, 0d, 100d);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the LightControlIntensityOffProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<double> LightControlIntensityOffProperty = new DoublePropertyDescriptor(A.LFD.K(35814), PropertyAccess.ReadWrite, false, A.LFD.K(35853), 0d, 0d, 100d);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the LightControlMotionDelayProperty property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<int> LightControlMotionDelayProperty = new IntPropertyDescriptor(A.LFD.K(36033), PropertyAccess.ReadWrite, false, A.LFD.K(36058), 0, 1, int.MaxValue);

        /// <summary>
        /// An <see cref="PropertyDescriptor{T}"/> object for the EnableIPv6Property property.
        /// </summary>
        /// <remarks>Read-write.</remarks>
        public static readonly PropertyDescriptor<bool> EnableIPv6Property = new PropertyDescriptor<bool>(A.LFD.K(36272), PropertyAccess.ReadWrite, false, A.LFD.K(36295));

        /// <summary>
        /// Message type sent with a null payload to ask the device for its configuration;
        /// HasFullAccessToDevice, RefreshFromDevice and the ConfigUpdateNotify branch all use it.
        /// </summary>
        private const SymplTraceMessageType RequestConfigurationFunction = (SymplTraceMessageType)0x300;

        /// <summary>
        /// Message type that carries the JObject of changed fields built by StartSaveConfiguration.
        /// </summary>
        private const SymplTraceMessageType SaveConfigurationFunction = (SymplTraceMessageType)0x301;

        #endregion

        /// <summary>
        /// log4net logger
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(A.LFD.K(5051), A.LFD.K(31057));

        /// <summary>
        /// Key is a group key, with string.Empty marking fields that stand alone. Item1 is the JSON
        /// field name, Item2 the descriptor, Item3 the setter from the device's text and Item4 the
        /// getter for outgoing JSON. Members of a non-empty group are always saved together. Every
        /// lookup scans all groups linearly, so a descriptor or field name placed in two tuples
        /// would be handled once per match.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]> propertyMap;

        /// <summary>
        /// Backs HasFullAccessToDevice and is one of the three conditions CanWrite checks; it
        /// starts false, so nothing is writable until the setter grants access.
        /// </summary>
        private bool hasFullAccessToDevice;
        /// <summary>
        /// Connection used for every outgoing message; while it is null, every send is skipped
        /// through the null-conditional call and CanWrite returns false.
        /// </summary>
        private SymplTraceConnection parentDevice;

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SymplTraceControllerDeviceConfiguration"/> class.
        /// </summary>
        /// <param name="identifier"><see cref="IdentifierProperty"/></param>
        /// <param name="reachableAddress"><see cref="ReachableAddressProperty"/></param>
        /// <param name="name"><see cref="DeviceConfiguration.DefaultNameProperty"/></param>
        internal SymplTraceControllerDeviceConfiguration(string identifier, IPAddress reachableAddress, string name) : base(DefaultNameProperty)
        {
            // Registration comes before the SetPropertyValueInternal calls below, which address
            // these same descriptors; a descriptor left unregistered here is also absent from
            // GetProperties, so it would never be dirty-checked or cleared.
            this.RegisterProperty<string>(NameProperty);
            this.RegisterProperty<string>(IdentifierProperty);
            this.RegisterProperty<IPAddress>(ReachableAddressProperty);
            this.RegisterProperty<string>(VersionProperty);
            this.RegisterProperty<bool>(EthernetEnableDhcpClientProperty);
            this.RegisterProperty<IPAddress>(EthernetIpAddressProperty);
            this.RegisterProperty<IPAddress>(EthernetSubnetMaskProperty);
            this.RegisterProperty<IPAddress>(EthernetGatewayIpAddressProperty);
            this.RegisterProperty<bool>(WifiEnableDhcpClientProperty);
            this.RegisterProperty<IPAddress>(WifiIpAddressProperty);
            this.RegisterProperty<IPAddress>(WifiSubnetMaskProperty);
            this.RegisterProperty<IPAddress>(WifiGatewayIpAddressProperty);
            this.RegisterProperty<string>(WifiSsidProperty);
            this.RegisterProperty<string>(WifiPasswordProperty);
            this.RegisterProperty<bool>(EnableAssetTrackingProperty);
            this.RegisterProperty<string>(SystemTimeProperty);
            this.RegisterProperty<SymplTraceDaliDimmingCurve>(DaliDimmingCurveProperty);
            this.RegisterProperty<int>(DaliMinLevelProperty);
            this.RegisterProperty<SymplTraceRelayBehavior>(RelayBehaviorProperty);
            this.RegisterProperty<bool>(EnableLightControlProperty);
            this.RegisterProperty<double>(LightControlIntensityOnProperty);
            this.RegisterProperty<double>(LightControlIntensityOffProperty);
            this.RegisterProperty<int>(LightControlMotionDelayProperty);
            this.RegisterProperty<bool>(EnableIPv6Property);

            // Only name, identifier and reachable address are seeded at construction; every other
            // property keeps its descriptor default until a GetConfigResponse fills it.
            this.SetPropertyValueInternal(NameProperty, name);
            this.SetPropertyValueInternal(IdentifierProperty, identifier);
            this.SetPropertyValueInternal(ReachableAddressProperty, reachableAddress);

            // Built in a local and assigned to the readonly field at the end, because a readonly
            // field can only be assigned in the constructor.
            var map = new Dictionary<string, Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]>();

            // Ethernet addressing group: because its key is non-empty, a change to any one member
            // resends all four. For example, editing only the subnet mask also sends the DHCP
            // flag, IP address and gateway.
            map.Add(A.LFD.K(31810), new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]
                                    {
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(31831), EthernetEnableDhcpClientProperty, this.O_ESys_EthernetEnableDhcpClient, this.O_ESys_EthernetEnableDhcpClient),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(31870), EthernetIpAddressProperty, this.O_ESys_EthernetIpAddress, this.O_ESys_EthernetIpAddress),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(31901), EthernetSubnetMaskProperty, this.O_ESys_EthernetSubnetMask, this.O_ESys_EthernetSubnetMask),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(31938), EthernetGatewayIpAddressProperty, this.O_ESys_EthernetGatewayIpAddress, this.O_ESys_EthernetGatewayIpAddress),
                                    });
            // Wi-Fi addressing group, saved as a unit under the same rule as the Ethernet group.
            map.Add(A.LFD.K(31975), new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]
                                    {
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(31988), WifiEnableDhcpClientProperty, this.O_ESys_WifiEnableDhcpClient, this.O_ESys_WifiEnableDhcpClient),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32029), WifiIpAddressProperty, this.O_ESys_WifiIpAddress, this.O_ESys_WifiIpAddress),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32062), WifiSubnetMaskProperty, this.O_ESys_WifiSubnetMask, this.O_ESys_WifiSubnetMask),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32101), WifiGatewayIpAddressProperty, this.O_ESys_WifiGatewayIpAddress, this.O_ESys_WifiGatewayIpAddress),
                                    });
            // SSID and password form their own group, so changing either one sends both fields
            // together.
            map.Add(A.LFD.K(32140), new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]
                                    {
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32171), WifiSsidProperty, this.O_ESys_WifiSsid, this.O_ESys_WifiSsid),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32198), WifiPasswordProperty, this.O_ESys_WifiPassword, this.O_ESys_WifiPassword),
                                    });
            // The empty key marks independent fields: StartSaveConfiguration sends only those that
            // are dirty and pulls in no neighbours. These fields are also the only ones
            // GetConfigResponse can set besides the grouped network fields.
            map.Add(string.Empty, new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]
                                    {
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32233), this.NameProperty, this.O_Name, this.O_Name),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32264), EnableAssetTrackingProperty, this.O_EnableAssetTracking, this.O_EnableAssetTracking),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32301), SystemTimeProperty, this.O_SystemTime, this.O_SystemTime),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32318), DaliDimmingCurveProperty, this.O_DaliDimmingCurve, this.O_DaliDimmingCurve),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32355), DaliMinLevelProperty, this.O_DaliMinLevel, this.O_DaliMinLevel),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32384), RelayBehaviorProperty, this.O_RelayBehavior, this.O_RelayBehavior),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32419), EnableLightControlProperty, this.O_EnableLightControl, this.O_EnableLightControl),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32438), LightControlIntensityOnProperty, this.O_LightControlIntensityOn, this.O_LightControlIntensityOn),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32469), LightControlIntensityOffProperty, this.O_LightControlIntensityOff, this.O_LightControlIntensityOff),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32502), LightControlMotionDelayProperty, this.O_LightControlMotionDelay, this.O_LightControlMotionDelay),
                                        new Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>(A.LFD.K(32533), EnableIPv6Property, this.O_EnableIPv6, this.O_EnableIPv6),
                                    });
            this.propertyMap = map;
        }

        #endregion

        #region members

        #region properties

        /// <summary>
        /// Gets a flag indicating whether the interface has read-write access to the device.
        /// </summary>
        public bool HasFullAccessToDevice
        {
            // Returns the stored flag; changes come only from internal callers through the setter.
            get => this.hasFullAccessToDevice;
            // The flag is stored before any request is sent, so CanWrite already reflects the new
            // access when the configuration answer arrives.
            internal set
            {
                this.hasFullAccessToDevice = value;
                // Only a grant triggers a request; revoking access clears nothing. A grant made
                // while no parent is attached sends nothing, and attaching a parent later does not
                // repeat the request.
                if (value)
                {
                    this.parentDevice?.SendMessage(RequestConfigurationFunction, null);
                }
            }
        }

        /// <summary>
        /// Attaching a connection makes sends possible; detaching disables them and discards
        /// pending edits.
        /// </summary>
        internal SymplTraceConnection ParentDevice
        {
            get => this.parentDevice;
            set
            {
                // Assigning a non-null connection sends nothing by itself; the configuration is
                // requested only through HasFullAccessToDevice, RefreshFromDevice or a
                // ConfigUpdateNotify message.
                this.parentDevice = value;
                if (value == null)
                {
                    // On detach every dirty flag is cleared, so edits made before the connection
                    // dropped are not sent by a later StartSaveConfiguration after reattaching.
                    foreach (PropertyDescriptorBase propertyDescriptor in this.GetProperties())
                    {
                        this.SetPropertyDirtyFlag(propertyDescriptor, false);
                    }
                }
            }
        }

        #endregion

        #endregion

        #region method

        /// <inheritdoc />
        public override bool CanWrite(PropertyDescriptorBase descriptor) => this.parentDevice != null && this.hasFullAccessToDevice && base.CanWrite(descriptor);

        /// <inheritdoc />
        public override void StartSaveConfiguration()
        {
            // A set, because the same descriptor can be reached both as a dirty property and as a
            // member of a dirty property's group; each is then written to the JSON once.
            var propertyDescriptors = new HashSet<PropertyDescriptorBase>();

            foreach (PropertyDescriptorBase propertyDescriptor in this.GetProperties())
            {
                // Only dirty properties start a save. A dirty property is added directly, which is
                // all an empty-key property needs.
                if (this.IsPropertyDirty(propertyDescriptor))
                {
                    propertyDescriptors.Add(propertyDescriptor);
                    foreach (KeyValuePair<string, Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[]> kvp in this.propertyMap)
                    {
                        foreach (Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>> prop in kvp.Value)
                        {
                            // When the dirty descriptor belongs to a non-empty group, every member
                            // of that group is added. For example, a dirty WifiSsidProperty also
                            // adds WifiPasswordProperty.
                            if (prop.Item2 == propertyDescriptor && kvp.Key != string.Empty)
                            {
                                foreach (Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>> innerProp in kvp.Value)
                                {
                                    propertyDescriptors.Add(innerProp.Item2);
                                }

                                // Stops scanning the current group's array once the group has been
                                // added; the outer loop still checks the remaining groups.
                                break;
                            }
                        }
                    }
                }
            }

            // Starts as an empty object, so with no dirty properties an empty object is still sent
            // whenever a parent exists.
            var changeedConfig = new JObject();

            foreach (PropertyDescriptorBase propertyDescriptor in propertyDescriptors)
            {
                foreach (Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[] prop in this.propertyMap.Values)
                {
                    foreach (Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>> pdd in prop)
                    {
                        // The field name comes from the tuple matching the descriptor. A
                        // descriptor registered but absent from the map, such as VersionProperty,
                        // never matches and is never sent.
                        if (pdd.Item2 == propertyDescriptor)
                        {
                            // The getter supplies the JSON value: IP addresses as text, enums as
                            // integers, and other values converted directly. For example, a dirty
                            // WifiSsidProperty yields an object with the SSID and password fields
                            // under their map names.
                            changeedConfig[pdd.Item1] = pdd.Item4();
                        }
                    }
                }
            }

            // Dirty flags are not cleared here; they are cleared only when a SetConfigResponse
            // reports success, so a failed or unanswered save leaves the properties dirty for the
            // next attempt.
            this.parentDevice?.SendMessage(SaveConfigurationFunction, changeedConfig);
        }

        /// <summary>
        /// Refreshes the configuration from the device.
        /// </summary>
        public void RefreshFromDevice() => this.parentDevice?.SendMessage(RequestConfigurationFunction, null);

        /// <summary>
        /// Handles various device messages.
        /// </summary>
        /// <param name="functionId">Command function that was received.</param>
        /// <param name="payload">A <see cref="JObject"/> that was received from the device.</param>
        internal void HandleDeviceMessage(SymplTraceMessageType functionId, JObject payload)
        {
            // Message types without a case here are ignored.
            switch (functionId)
            {
                case SymplTraceMessageType.DeviceInfoResponse:
                    // A null payload leaves name and version unchanged.
                    if (payload != null)
                    {
                        string name = payload[A.LFD.K(1815)]?.Value<string>();
                        string version = payload[A.LFD.K(31509)]?.Value<string>();

                        // Each field is applied only when present, so a response missing a key
                        // does not overwrite the current value with null.
                        if (name != null)
                        {
                            this.SetPropertyValueInternal(NameProperty, name);
                        }

                        if (version != null)
                        {
                            this.SetPropertyValueInternal(VersionProperty, version);
                        }
                    }

                    break;
                case SymplTraceMessageType.GetConfigResponse:
                    if (payload != null)
                    {
                        // Each payload key is matched against Item1 in every group; keys with no
                        // matching tuple are ignored, and properties missing from the payload keep
                        // their values.
                        foreach (KeyValuePair<string, JToken> pair in payload)
                        {
                            foreach (Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>>[] prop in this.propertyMap.Values)
                            {
                                foreach (Tuple<string, PropertyDescriptorBase, Action<string>, Func<JToken>> pdd in prop)
                                {
                                    if (pdd.Item1 == pair.Key)
                                    {
                                        try
                                        {
                                            // The setter receives the JToken's ToString text. For
                                            // a JSON boolean this is "True" or "False", which
                                            // bool.Parse accepts, and a number such as 3 becomes
                                            // "3" for int.Parse.
                                            pdd.Item3(pair.Value.ToString());
                                        }
                                        catch (Exception)
                                        {
                                            // Any exception from parsing or setting one field is
                                            // logged with the identifier, key and raw value, and
                                            // the loop continues, so one bad field does not stop
                                            // the rest of the payload from applying.
                                            this.log.Error(string.Format(A.LFD.K(31524), this.GetPropertyValue(IdentifierProperty), pair.Key, pair.Value));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;
                case SymplTraceMessageType.SetConfigResponse:
                    // A null payload or a missing key gives null, which fails the comparison below
                    // and is logged as an error.
                    string result = payload?[A.LFD.K(31274)]?.Value<string>();

                    if (result == A.LFD.K(31240))
                    {
                        // On success every registered property's dirty flag is cleared, so nothing
                        // is resent until it changes again.
                        foreach (PropertyDescriptorBase propertyDescriptor in this.GetProperties())
                        {
                            this.SetPropertyDirtyFlag(propertyDescriptor, false);
                        }
                    }
                    else
                    {
                        // On failure the dirty flags stay set, so the next StartSaveConfiguration
                        // sends the same changes again.
                        this.log.Error(A.LFD.K(31688) + this.GetPropertyValue(IdentifierProperty) + A.LFD.K(31807));
                    }

                    break;
                // The notification's payload is ignored; the whole configuration is requested
                // instead, and the answer is applied through the GetConfigResponse branch.
                case SymplTraceMessageType.ConfigUpdateNotify:
                    this.parentDevice?.SendMessage(RequestConfigurationFunction, null);
                    break;
            }
        }

        /// <summary>
        /// Updates the name and the reachable address of the device.
        /// </summary>
        /// <param name="reachableAddress">The new value for the <see cref="ReachableAddressProperty"/> property.</param>
        /// <param name="name">The new value for the <see cref="DeviceConfiguration.NameProperty"/> property.</param>
        internal void UpdateDeviceInfo(IPAddress reachableAddress, string name)
        {
            // Both values are written unconditionally, including null, unlike the
            // DeviceInfoResponse branch, which skips fields that are missing.
            this.SetPropertyValueInternal(NameProperty, name);
            this.SetPropertyValueInternal(ReachableAddressProperty, reachableAddress);
        }

        /// <summary>
        /// Each of these method names has two overloads. In the map's tuple constructor, the string
        /// overload binds to the Action&lt;string&gt; slot and the parameterless overload binds to
        /// the Func&lt;JToken&gt; slot.
        /// </summary>
        private void O_ESys_EthernetEnableDhcpClient(string jSetVal)
        {
            // bool.Parse ignores case and surrounding whitespace, so "True" and "false" both work,
            // while "1" throws and is logged by the caller.
            this.SetPropertyValueInternal(EthernetEnableDhcpClientProperty, bool.Parse(jSetVal));
        }

        private JToken O_ESys_EthernetEnableDhcpClient()
        {
            // The bool converts implicitly to a JSON boolean.
            return this.GetPropertyValue(EthernetEnableDhcpClientProperty);
        }

        private void O_ESys_EthernetIpAddress(string jSetVal)
        {
            // IPAddress.Parse throws FormatException on malformed text; HandleDeviceMessage
            // catches it and keeps the old address.
            this.SetPropertyValueInternal(EthernetIpAddressProperty, IPAddress.Parse(jSetVal));
        }

        private JToken O_ESys_EthernetIpAddress()
        {
            return this.GetPropertyValue(EthernetIpAddressProperty)?.ToString();
        }

        private void O_ESys_EthernetSubnetMask(string jSetVal)
        {
            this.SetPropertyValueInternal(EthernetSubnetMaskProperty, IPAddress.Parse(jSetVal));
        }

        private JToken O_ESys_EthernetSubnetMask()
        {
            return this.GetPropertyValue(EthernetSubnetMaskProperty)?.ToString();
        }

        private void O_ESys_EthernetGatewayIpAddress(string jSetVal)
        {
            // Parsed the same way as the Ethernet IP address; a bad gateway string leaves the
            // other group members untouched because each field is set separately.
            this.SetPropertyValueInternal(EthernetGatewayIpAddressProperty, IPAddress.Parse(jSetVal));
        }

        private JToken O_ESys_EthernetGatewayIpAddress()
        {
            return this.GetPropertyValue(EthernetGatewayIpAddressProperty)?.ToString();
        }

        private void O_ESys_WifiEnableDhcpClient(string jSetVal)
        {
            // Stored independently of the Wi-Fi address fields; a true value here does not clear
            // the stored static addresses.
            this.SetPropertyValueInternal(WifiEnableDhcpClientProperty, bool.Parse(jSetVal));
        }

        private JToken O_ESys_WifiEnableDhcpClient()
        {
            return this.GetPropertyValue(WifiEnableDhcpClientProperty);
        }

        private void O_ESys_WifiIpAddress(string jSetVal)
        {
            this.SetPropertyValueInternal(WifiIpAddressProperty, IPAddress.Parse(jSetVal));
        }

        private JToken O_ESys_WifiIpAddress()
        {
            // Text form of the Wi-Fi address, or null when unset.
            return this.GetPropertyValue(WifiIpAddressProperty)?.ToString();
        }

        private void O_ESys_WifiSubnetMask(string jSetVal)
        {
            // Parsed like the Ethernet mask; only the address format is checked.
            this.SetPropertyValueInternal(WifiSubnetMaskProperty, IPAddress.Parse(jSetVal));
        }

        private JToken O_ESys_WifiSubnetMask()
        {
            return this.GetPropertyValue(WifiSubnetMaskProperty)?.ToString();
        }

        private void O_ESys_WifiGatewayIpAddress(string jSetVal)
        {
            // A failed parse here is logged by HandleDeviceMessage and does not stop the remaining
            // Wi-Fi fields from applying.
            this.SetPropertyValueInternal(WifiGatewayIpAddressProperty, IPAddress.Parse(jSetVal));
        }

        private JToken O_ESys_WifiGatewayIpAddress()
        {
            return this.GetPropertyValue(WifiGatewayIpAddressProperty)?.ToString();
        }

        private void O_ESys_WifiSsid(string jSetVal)
        {
            // Stored verbatim with no trimming or validation.
            this.SetPropertyValueInternal(WifiSsidProperty, jSetVal);
        }

        private JToken O_ESys_WifiSsid()
        {
            return this.GetPropertyValue(WifiSsidProperty);
        }

        private void O_ESys_WifiPassword(string jSetVal)
        {
            // Stored verbatim from the device's configuration.
            this.SetPropertyValueInternal(WifiPasswordProperty, jSetVal);
        }

        private JToken O_ESys_WifiPassword()
        {
            // Returned as stored and sent whenever any member of the SSID and password group is
            // dirty.
            return this.GetPropertyValue(WifiPasswordProperty);
        }

        private void O_Name(string jSetVal)
        {
            // NameProperty can be written from three places: this setter, DeviceInfoResponse and
            // UpdateDeviceInfo. Whichever runs last wins.
            this.SetPropertyValueInternal(NameProperty, jSetVal);
        }

        private JToken O_Name()
        {
            // A string converts implicitly to a JSON string.
            return this.GetPropertyValue(NameProperty);
        }

        private void O_EnableAssetTracking(string jSetVal)
        {
            this.SetPropertyValueInternal(EnableAssetTrackingProperty, bool.Parse(jSetVal));
        }

        private JToken O_EnableAssetTracking()
        {
            return this.GetPropertyValue(EnableAssetTrackingProperty);
        }

        private void O_SystemTime(string jSetVal)
        {
            // Kept as the device's text with no date parsing, so any string is accepted.
            this.SetPropertyValueInternal(SystemTimeProperty, jSetVal);
        }

        private JToken O_SystemTime()
        {
            // Returned unchanged as a string.
            return this.GetPropertyValue(SystemTimeProperty);
        }

        private void O_DaliDimmingCurve(string jSetVal)
        {
            // The text is read as an integer and converted to the enum. For example, "2" becomes
            // the member with value 2. Enum.ToObject also accepts numbers with no named member,
            // while non-integer text such as "1.5" makes int.Parse throw.
            this.SetPropertyValueInternal(DaliDimmingCurveProperty, (SymplTraceDaliDimmingCurve)Enum.ToObject(typeof(SymplTraceDaliDimmingCurve), int.Parse(jSetVal)));
        }

        private JToken O_DaliDimmingCurve()
        {
            // Cast to int so the device receives the numeric value rather than the enum's name.
            return (int)this.GetPropertyValue(DaliDimmingCurveProperty);
        }

        private void O_DaliMinLevel(string jSetVal)
        {
            // int.Parse accepts an optional sign and surrounding whitespace, so "10" and " 10 "
            // both give 10.
            this.SetPropertyValueInternal(DaliMinLevelProperty, int.Parse(jSetVal));
        }

        private JToken O_DaliMinLevel()
        {
            // Returned as a JSON integer.
            return this.GetPropertyValue(DaliMinLevelProperty);
        }

        private void O_RelayBehavior(string jSetVal)
        {
            // Converted with the same integer-to-enum rule as the dimming curve.
            this.SetPropertyValueInternal(RelayBehaviorProperty, (SymplTraceRelayBehavior)Enum.ToObject(typeof(SymplTraceRelayBehavior), int.Parse(jSetVal)));
        }

        private JToken O_RelayBehavior()
        {
            // Sent as a number, mirroring the parse in the setter.
            return (int)this.GetPropertyValue(RelayBehaviorProperty);
        }

        private void O_EnableLightControl(string jSetVal)
        {
            // Parsed with the same bool.Parse rule as the other flags.
            this.SetPropertyValueInternal(EnableLightControlProperty, bool.Parse(jSetVal));
        }

        private JToken O_EnableLightControl()
        {
            return this.GetPropertyValue(EnableLightControlProperty);
        }

        private void O_LightControlIntensityOn(string jSetVal)
        {
            // double.Parse(string) follows the current culture's number format; under a culture
            // using '.' as the decimal separator, "50.5" gives 50.5.
            this.SetPropertyValueInternal(LightControlIntensityOnProperty, double.Parse(jSetVal));
        }

        private JToken O_LightControlIntensityOn()
        {
            // Returned as a JSON floating-point number.
            return this.GetPropertyValue(LightControlIntensityOnProperty);
        }

        private void O_LightControlIntensityOff(string jSetVal)
        {
            // Parsed with the same culture-dependent rule as the on-intensity.
            this.SetPropertyValueInternal(LightControlIntensityOffProperty, double.Parse(jSetVal));
        }

        private JToken O_LightControlIntensityOff()
        {
            return this.GetPropertyValue(LightControlIntensityOffProperty);
        }

        private void O_LightControlMotionDelay(string jSetVal)
        {
            // Integer text such as "30" gives 30; a fractional value makes int.Parse throw, and
            // the caller logs it.
            this.SetPropertyValueInternal(LightControlMotionDelayProperty, int.Parse(jSetVal));
        }

        private JToken O_LightControlMotionDelay()
        {
            // Returned as a JSON integer.
            return this.GetPropertyValue(LightControlMotionDelayProperty);
        }

        private void O_EnableIPv6(string jSetVal)
        {
            // Accepts "True" or "False" in any case; other text throws, and HandleDeviceMessage
            // logs it.
            this.SetPropertyValueInternal(EnableIPv6Property, bool.Parse(jSetVal));
        }

        private JToken O_EnableIPv6()
        {
            // Returned as a JSON boolean and sent only when this property itself is dirty, since
            // it sits in the empty-key group.
            return this.GetPropertyValue(EnableIPv6Property);
        }

        #endregion
    }
}
