/*
 * Holds the configuration of one DALI ballast as a set of typed property objects: group
 * membership, four level settings, fade time and rate, colour type, sixteen scene levels,
 * colour-temperature bounds and electric power figures, all created against the inherited
 * Properties collection. Optional DT6 and DT8 extensions live in a dictionary keyed by device
 * type. They are created or removed when parameters carrying the DT6 or DT8 enabled keys arrive
 * through InitDeviceExtensions or UpdateSingleProperty. A property change event goes to the base
 * class first. A DT6 curve change then switches the dimming curve and refreshes the level
 * properties, and the event is finally forwarded to every extension.
 */
namespace Torverex.Dali.Engine
{
    using System;
    using System.Collections.Generic;


    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    internal class DaliConfigBallast : DaliConfigDevice
    {
        /// <summary>
        /// Level properties whose values follow the dimming curve. After construction it holds
        /// MinLevel, MaxLevel, SystemFailureLevel and PowerOnLevel followed by scenes 0 to 15, 20
        /// entries in all. UpdatePercentCurveProperties walks it, and Dispose clears it before
        /// disposing the items through their own fields.
        /// </summary>
        internal readonly List<DaliPercentCurveProperty> DimmingProperties = new List<DaliPercentCurveProperty>();
        internal readonly DaliUIntProperty PropObjMemberOfGroups;
        internal readonly DaliPercentCurveProperty PropObjMinLevel;
        internal readonly DaliPercentCurveProperty PropObjMaxLevel;
        internal readonly DaliPercentCurveProperty PropObjSystemFailureLevel;
        internal readonly DaliPercentCurveProperty PropObjPowerOnLevel;
        internal readonly DaliByteProperty PropObjFadeTime;
        internal readonly DaliByteProperty PropObjFadeRate;
        internal readonly DaliByteProperty PropObjBallastColorType;
        /// <summary>
        /// Scene levels indexed by scene number 0 to 15; the same objects also sit in
        /// DimmingProperties.
        /// </summary>
        internal readonly List<DaliPercentCurveProperty> PropObjScenes;

        internal readonly DaliUIntProperty PropObjTemperatureKelvinMin;
        internal readonly DaliUIntProperty PropObjTemperatureKelvinMax;

        internal readonly DaliDoubleProperty PropObjElectricPowerLightOff;
        internal readonly DaliDoubleProperty PropObjElectricPowerMin;
        internal readonly DaliDoubleProperty PropObjElectricPowerMax;

        /// <summary>
        /// Holds at most one extension per device type, because CreateAndAddBallastExtensionConfig
        /// skips types already present; only DT6 and DT8 ever get an entry.
        /// </summary>
        private readonly Dictionary<DaliRealBallastDeviceType, DaliConfigBallastExtension> _configExtensions =
            new Dictionary<DaliRealBallastDeviceType, DaliConfigBallastExtension>();

        /// <summary>
        /// Makes this class's Dispose run once; DaliConfigDevice keeps its own flag for its part.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The base constructor runs first and creates Properties, so every property object below
        /// can be created against it; every ballast uses DaliStandard and channel number 0xFF.
        /// </summary>
        public DaliConfigBallast(byte shortAddress, Guid deviceId, DaliDeviceType deviceType)
            : base(DaliProtocolType.DaliStandard, shortAddress, 0xFF, deviceId, deviceType)
        {
            // Group membership is a 16-bit value from 0 to 0xFFFF and is the only ballast property
            // here with Highest update priority; the levels, fade settings, colour type and scenes
            // use Lowest.
            this.PropObjMemberOfGroups = new DaliUIntProperty(this.Properties, DaliDevicePropertyIds.PropIdMemberOfGroups, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0xFFFF, DaliBaseProperty.UpdatePriority.Highest);

            // MinLevel starts at 0x00 and MaxLevel at 0xFE, both limited to 0x00..0xFE, while
            // SystemFailureLevel (start 0xFE) and PowerOnLevel (start 0xF0) may reach 0xFF.
            this.PropObjMinLevel = new DaliPercentCurveProperty(this.Properties, DaliDevicePropertyIds.PropIdMinLevel, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0x00, 0x00, 0xFE, DaliBaseProperty.UpdatePriority.Lowest);
            this.PropObjMaxLevel = new DaliPercentCurveProperty(this.Properties, DaliDevicePropertyIds.PropIdMaxLevel, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFE, 0x00, 0xFE, DaliBaseProperty.UpdatePriority.Lowest);
            this.PropObjSystemFailureLevel = new DaliPercentCurveProperty(this.Properties, DaliDevicePropertyIds.PropIdSystemFailureLevel, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFE, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.Lowest);
            this.PropObjPowerOnLevel = new DaliPercentCurveProperty(this.Properties, DaliDevicePropertyIds.PropIdPowerOnLevel, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xF0, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.Lowest);
            // Fade time and fade rate both take 0 to 15 and start at 0.
            this.PropObjFadeTime = new DaliByteProperty(this.Properties, DaliDevicePropertyIds.PropIdFadeTime, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 15, DaliBaseProperty.UpdatePriority.Lowest);
            this.PropObjFadeRate = new DaliByteProperty(this.Properties, DaliDevicePropertyIds.PropIdFadeRate, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 15, DaliBaseProperty.UpdatePriority.Lowest);

            this.PropObjBallastColorType = new DaliByteProperty(this.Properties, DaliDevicePropertyIds.PropIdBallastColorType, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0x00, 0x00, 0x08, DaliBaseProperty.UpdatePriority.Lowest);

            // Only the four levels are added here and the scenes are appended inside the loop, so
            // the list holds the levels first and then scenes 0 to 15.
            this.DimmingProperties.Add(this.PropObjMinLevel);
            this.DimmingProperties.Add(this.PropObjMaxLevel);
            this.DimmingProperties.Add(this.PropObjSystemFailureLevel);
            this.DimmingProperties.Add(this.PropObjPowerOnLevel);

            this.PropObjScenes = new List<DaliPercentCurveProperty>();
            // Builds sixteen scenes. Each id is PropIdSceneX combined with the index i, and each
            // scene carries its number as a byte under the SceneNo key of its extra data.
            for (var i = 0; i < 16; i++)
            {
                var name = DaliDevicePropertyIds.PropIdSceneX + i; // Prefix "_" nicht dem Bezeichner voranstellen, da sonst problem bei Mapping!
                // Scenes start at 0xFF within 0x00..0xFF, unlike the levels above, which start at
                // 0x00, 0xFE or 0xF0.
                DaliPercentCurveProperty scene = new DaliPercentCurveProperty(this.Properties, name, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFF, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.Lowest, 0, false, 0xFF, new Dictionary<string, object>
                {
                    {
                        "SceneNo", (byte)i
                    }
                });

                this.PropObjScenes.Add(scene); // Für Zugriff über Index
                this.DimmingProperties.Add(scene); // Für eintfachen Zugriff
            }

            // The minimum's upper bound, 19999, stays one below the maximum's start value of
            // 20000, and both share the floor of 2000; neither property gets an update priority.
            this.PropObjTemperatureKelvinMin = new DaliUIntProperty(this.Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMin, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 2000, 2000, 19999, DaliBaseProperty.UpdatePriority.None); // set initial value to min!
            this.PropObjTemperatureKelvinMax = new DaliUIntProperty(this.Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMax, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 20000, 2000, 20000, DaliBaseProperty.UpdatePriority.None);

            // The power figures start at 5, 10 and 20 for light off, minimum and maximum, accept
            // any non-negative double and carry no update priority.
            this.PropObjElectricPowerLightOff = new DaliDoubleProperty(this.Properties, DaliDevicePropertyIds.PropIdElectricPowerLightOff, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 5d, 0d, double.MaxValue, DaliBaseProperty.UpdatePriority.None);
            this.PropObjElectricPowerMin = new DaliDoubleProperty(this.Properties, DaliDevicePropertyIds.PropIdElectricPowerMin, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 10d, 0d, double.MaxValue, DaliBaseProperty.UpdatePriority.None);
            this.PropObjElectricPowerMax = new DaliDoubleProperty(this.Properties, DaliDevicePropertyIds.PropIdElectricPowerMax, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 20d, 0d, double.MaxValue, DaliBaseProperty.UpdatePriority.None);
        }

        /// <summary>
        /// Disposes the group, level, fade and scene properties held in fields, then lets
        /// DaliConfigDevice dispose the shared Properties collection.
        /// </summary>
        public override void Dispose()
        {
            // A second call returns here, so the scenes and the base collection are disposed only
            // once.
            if (this._isDisposed)
            {
                return;
            }

            this._isDisposed = true;

            // Clearing the list first leaves UpdatePercentCurveProperties nothing to walk if it
            // runs afterwards; the items themselves are disposed through their own fields below.
            this.DimmingProperties.Clear();

            this.PropObjMemberOfGroups?.Dispose();

            this.PropObjMinLevel?.Dispose();
            this.PropObjMaxLevel?.Dispose();
            this.PropObjSystemFailureLevel?.Dispose();
            this.PropObjPowerOnLevel?.Dispose();
            this.PropObjFadeTime?.Dispose();
            this.PropObjFadeRate?.Dispose();

            // PropObjScenes still holds the scenes after DimmingProperties was cleared, so each
            // scene is disposed here once.
            foreach (var scene in this.PropObjScenes)
            {
                scene.Dispose();
            }

            // Base disposal comes last, so the Properties collection outlives the properties
            // disposed above.
            base.Dispose();
        }

        /// <summary>
        /// Removes the entry before disposing it, so a later OnPropertyChanged no longer forwards
        /// to the disposed extension; a type that is not present is a no-op.
        /// </summary>
        private void RemoveAndDisposeBallastExtensionConfig(DaliRealBallastDeviceType ballastDeviceType)
        {
            if (this._configExtensions.TryGetValue(ballastDeviceType, out DaliConfigBallastExtension configExtension))
            {
                this._configExtensions.Remove(ballastDeviceType);
                configExtension?.Dispose();
            }
        }

        /// <summary>
        /// The base handler runs first and the DT6 curve is applied next, so extensions see the
        /// event last, after CurrentDimmingCurve and the level values have been refreshed.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt6DimmingCurve)
            {
                if (e.Value != null && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    // The cast relies on the Byte check above. A value of 0 selects Logarithmic
                    // and every other byte selects Linear; for example, 1 and 0xFF both give
                    // Linear.
                    byte value = (byte)e.Value;
                    this.CurrentDimmingCurve = value == 0 ? DaliBallastDimmingCurveType.Logarithmic : DaliBallastDimmingCurveType.Linear;
                }

                // Wird ein DT6-Dimming-Kurvenmodus gesetzt, aktualisiert sich der Wert in percentCurve der PercentCurveProperties der Simulation
                this.UpdatePercentCurveProperties();
            }

            // Every event reaches each enabled extension, whatever its id; DT8 reacts only to its
            // initial colour type and DT6 ignores all events.
            foreach (KeyValuePair<DaliRealBallastDeviceType, DaliConfigBallastExtension> kvp in this._configExtensions)
            {
                kvp.Value?.OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// Returns a new set built from the dictionary keys, so callers can change it without
        /// touching the enabled extensions; it lists only DT6 and DT8, since no other type is ever
        /// stored.
        /// </summary>
        public HashSet<DaliRealBallastDeviceType> GetDeviceTypeExtensions()
        {
            HashSet<DaliRealBallastDeviceType> deviceTypes = new HashSet<DaliRealBallastDeviceType>();

            foreach (KeyValuePair<DaliRealBallastDeviceType, DaliConfigBallastExtension> kvp in this._configExtensions)
            {
                deviceTypes.Add(kvp.Key);
            }

            return deviceTypes;
        }

        /// <summary>
        /// Expects a non-null list whose DT6 and DT8 enabled entries carry boxed bool values,
        /// because the casts throw InvalidCastException otherwise. Other keys are ignored, and
        /// entries are applied in order, so a later entry for the same type wins.
        /// </summary>
        public void InitDeviceExtensions(List<DaliKeyValuePair> configParams)
        {
            foreach (DaliKeyValuePair param in configParams)
            {
                if (param.Key == DaliDevicePropertyIds.ExtensionIdDt6Enabled)
                {
                    this.UpdateExtensionEnabled(DaliRealBallastDeviceType.Dt6LedModules, (bool)param.Value);
                }
                else
                if (param.Key == DaliDevicePropertyIds.ExtensionIdDt8Enabled)
                {
                    this.UpdateExtensionEnabled(DaliRealBallastDeviceType.Dt8ColorControl, (bool)param.Value);
                }
            }
        }

        /// <summary>
        /// Handles the two extension-enabled keys itself and returns, so they never reach the
        /// property lookup in DaliConfigDevice. Null inputs are ignored, and every other key goes
        /// on to the base with the same curve.
        /// </summary>
        protected override void UpdateSingleProperty(DaliBallastDimmingCurveType dimmingCurve, DaliBaseProperties destProps, DaliKeyValuePair sourceParam)
        {
            if (sourceParam == null || destProps == null)
            {
                return;
            }

            if (sourceParam.Key == DaliDevicePropertyIds.ExtensionIdDt6Enabled)
            {
                this.UpdateExtensionEnabled(DaliRealBallastDeviceType.Dt6LedModules, (bool)sourceParam.Value);
                return;
            }

            if (sourceParam.Key == DaliDevicePropertyIds.ExtensionIdDt8Enabled)
            {
                this.UpdateExtensionEnabled(DaliRealBallastDeviceType.Dt8ColorControl, (bool)sourceParam.Value);
                return;
            }

            base.UpdateSingleProperty(dimmingCurve, destProps, sourceParam);
        }

        /// <summary>
        /// Asks each level and scene property to recompute its value for CurrentDimmingCurve; null
        /// entries are skipped.
        /// </summary>
        private void UpdatePercentCurveProperties()
        {
            // backwards because scene gets deleted during iterating
            for (var i = this.DimmingProperties.Count - 1; i >= 0; i--)
            {
                this.DimmingProperties[i]?.UpdateValueByCurrentDimmingCurve();
            }
        }

        /// <summary>
        /// True creates the extension if it is missing and false disposes it if present, so
        /// repeating either call changes nothing. For example, enabling DT8 twice keeps the first
        /// instance and its property values.
        /// </summary>
        private void UpdateExtensionEnabled(DaliRealBallastDeviceType ballastDeviceType, bool enabled)
        {
            if (enabled)
            {
                this.CreateAndAddBallastExtensionConfig(ballastDeviceType);
                return;
            }

            this.RemoveAndDisposeBallastExtensionConfig(ballastDeviceType);
        }

        /// <summary>
        /// Types other than DT6 and DT8 fall through without an entry, so enabling them has no
        /// effect and GetDeviceTypeExtensions never reports them.
        /// </summary>
        private void CreateAndAddBallastExtensionConfig(DaliRealBallastDeviceType ballastDeviceType)
        {
            // Keeps the existing extension instead of building a second one that would create its
            // properties against Properties again.
            if (this._configExtensions.ContainsKey(ballastDeviceType))
            {
                return;
            }

            switch (ballastDeviceType)
            {
                case DaliRealBallastDeviceType.Dt6LedModules:
                {
                    // Each extension receives this ballast so it can create its properties in the
                    // shared Properties collection.
                    this._configExtensions.Add(ballastDeviceType, new DaliConfigBallastExtensionDt6(this));
                    break;
                }

                case DaliRealBallastDeviceType.Dt8ColorControl:
                {
                    this._configExtensions.Add(ballastDeviceType, new DaliConfigBallastExtensionDt8(this));
                    break;
                }

                case DaliRealBallastDeviceType.Dt0FluorescentLamps:
                    break;
                case DaliRealBallastDeviceType.Dt1EmergencyLighting:
                    break;
                case DaliRealBallastDeviceType.Dt2DischargeLamps:
                    break;
                case DaliRealBallastDeviceType.Dt3HalogenLamps:
                    break;
                case DaliRealBallastDeviceType.Dt4SupplyVoltageController:
                    break;
                case DaliRealBallastDeviceType.Dt5DigitalToVoltage:
                    break;
                case DaliRealBallastDeviceType.Dt7SwitchingFunction:
                    break;
                case DaliRealBallastDeviceType.Dt9Sequencer:
                    break;
                default:
                    break;
            }
        }
    }
}
