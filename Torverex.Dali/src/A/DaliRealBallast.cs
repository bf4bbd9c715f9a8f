/*
 * Models an engine-protocol ballast. Its constructor registers a fixed set of DALI properties in
 * the inherited property set: group membership, four levels, fade time and rate, colour type,
 * sixteen scenes, colour-temperature limits and three power values. The level properties and
 * scenes are also kept in levelProperties. Optional DT6 and DT8 extensions are created or removed
 * from boolean enable pairs arriving through ApplyProperty or ApplyExtensions. They are held one
 * per type in extensions, and each receives every property change after the ballast handles it. A
 * DT6 dimming-curve change updates DimmingCurve and refreshes every level property.
 */
namespace A 
{ 
    internal sealed class DaliRealBallast : DaliBallast
    { 
        internal readonly ZW memberOfGroups;
        internal readonly FI minLevel;
        internal readonly FI maxLevel;
        internal readonly FI systemFailureLevel;
        internal readonly FI powerOnLevel;
        internal readonly DX fadeTime;
        internal readonly DX fadeRate;
        internal readonly DX colorType;
        internal readonly System.Collections.Generic.List<FI> scenes;
        internal readonly ZW temperatureKelvinMin;
        internal readonly ZW temperatureKelvinMax;
        internal readonly KI powerLightOff;
        internal readonly KI powerMin;
        internal readonly KI powerMax;
        private bool disposed;
        /// <summary>
        /// Holds the four level properties followed by the sixteen scenes, 20 entries in all. They
        /// are refreshed together when the dimming curve changes.
        /// </summary>
        internal readonly System.Collections.Generic.List<FI> levelProperties = new System.Collections.Generic.List<FI>();
        /// <summary>
        /// Holds at most one extension per device type, because AddExtension returns early when the
        /// type is already present.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Torverex.Dali.Engine.DaliRealBallastDeviceType, DaliRealBallastDtX> extensions = new System.Collections.Generic.Dictionary<Torverex.Dali.Engine.DaliRealBallastDeviceType, DaliRealBallastDtX>();

        public DaliRealBallast(byte shortAddress, System.Guid deviceId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType) 
            : base(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.Engine, shortAddress, 255, deviceId, deviceType) 
        { 
            // The range 0 to 65535 spans a 16-bit value; the default is 0.
            memberOfGroups = new ZW(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdMemberOfGroups, LH.QH.K, UX.EX.None, UX.EX.None, 0u, 0u, 65535u, LH.XH.F, 0u, false, byte.MaxValue, null); 
            // Minimum and maximum levels are limited to 0–254, while the system-failure and
            // power-on levels allow 0–255. The defaults are 0, 254, 254 and 240.
            minLevel = new FI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdMinLevel, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 254, LH.XH.M, 0u, false, byte.MaxValue, null, 0.00001);
            maxLevel = new FI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdMaxLevel, LH.QH.K, UX.EX.None, UX.EX.None, 254, 0, 254, LH.XH.M, 0u, false, byte.MaxValue, null, 0.00001);
            systemFailureLevel = new FI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdSystemFailureLevel, LH.QH.K, UX.EX.None, UX.EX.None, 254, 0, 255, LH.XH.M, 0u, false, byte.MaxValue, null, 0.00001);
            powerOnLevel = new FI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdPowerOnLevel, LH.QH.K, UX.EX.None, UX.EX.None, 240, 0, 255, LH.XH.M, 0u, false, byte.MaxValue, null, 0.00001);
            // Fade time and fade rate both accept 0–15; colour type accepts 0–8.
            fadeTime = new DX(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdFadeTime, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 15, LH.XH.M, 0u, false, byte.MaxValue, null);
            fadeRate = new DX(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdFadeRate, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 15, LH.XH.M, 0u, false, byte.MaxValue, null);
            colorType = new DX(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdBallastColorType, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 8, LH.XH.M, 0u, false, byte.MaxValue, null);
            levelProperties.Add(minLevel); 
            levelProperties.Add(maxLevel); 
            levelProperties.Add(systemFailureLevel); 
            levelProperties.Add(powerOnLevel); 
            scenes = new System.Collections.Generic.List<FI>(); 
            // Sixteen scenes are registered with ids formed as PropIdSceneX plus the index; index
            // 3 gives PropIdSceneX + "3". Each scene defaults to 255 and carries its byte index
            // under the QBY.K(8683) key.
            for (int index = 0; index < 16; index++) 
            { 
                FI scene = new FI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdSceneX + index.ToString(), LH.QH.K, UX.EX.None, UX.EX.None, 255, 0, 255, LH.XH.M, 0u, false, byte.MaxValue, new System.Collections.Generic.Dictionary<string, object> { [QBY.K(8683)] = (byte)index }, 0.00001); 
                scenes.Add(scene); 
                levelProperties.Add(scene); 
            } 
            // The minimum accepts 2000–19999 and the maximum 2000–20000, with defaults of 2000 and
            // 20000.
            temperatureKelvinMin = new ZW(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdTemperatureKelvinMin, LH.QH.K, UX.EX.None, UX.EX.None, 2000u, 2000u, 19999u, LH.XH.K, 0u, false, byte.MaxValue, null); 
            temperatureKelvinMax = new ZW(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdTemperatureKelvinMax, LH.QH.K, UX.EX.None, UX.EX.None, 20000u, 2000u, 20000u, LH.XH.K, 0u, false, byte.MaxValue, null); 
            // The power values default to 5, 10 and 20 and have no upper bound below
            // double.MaxValue.
            powerLightOff = new KI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerLightOff, LH.QH.K, UX.EX.None, UX.EX.None, 5d, 0d, double.MaxValue, LH.XH.K, 0u, false, byte.MaxValue, null, 0.00001); 
            powerMin = new KI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerMin, LH.QH.K, UX.EX.None, UX.EX.None, 10d, 0d, double.MaxValue, LH.XH.K, 0u, false, byte.MaxValue, null, 0.00001); 
            powerMax = new KI(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerMax, LH.QH.K, UX.EX.None, UX.EX.None, 20d, 0d, double.MaxValue, LH.XH.K, 0u, false, byte.MaxValue, null, 0.00001); 
        }

        public override void Dispose() 
        { 
            if (disposed) return; 
            disposed = true; 
            // Once the list is emptied, a later RefreshLevelProperties call finds nothing to
            // refresh.
            levelProperties.Clear(); 
            memberOfGroups?.Dispose(); 
            minLevel?.Dispose(); 
            maxLevel?.Dispose(); 
            systemFailureLevel?.Dispose(); 
            powerOnLevel?.Dispose(); 
            fadeTime?.Dispose(); 
            fadeRate?.Dispose(); 
            // Each of the sixteen scene properties is disposed.
            foreach (FI scene in scenes)
            { 
                scene.Dispose(); 
            } 
        }

        private void RemoveExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType type)
        { 
            if (extensions.TryGetValue(type, out DaliRealBallastDtX extension))
            { 
                // The entry is removed before disposal, so the dictionary never holds a disposed
                // extension.
                extensions.Remove(type); 
                extension?.Dispose(); 
            } 
        }

        public override void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs e)
        { 
            base.OnPropertyChanged(e); 
            if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt6DimmingCurve) 
            { 
                // Only a non-null byte value changes the curve. For example, 0 gives Logarithmic
                // and 1 or any other byte gives Linear.
                if (e.Value != null && e.ValueType == Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs.PropertyValueType.Byte) 
                { 
                    byte curve = (byte)e.Value;
                    DimmingCurve = curve == 0 ? Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType.Logarithmic : Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType.Linear; 
                } 
                // Runs even when the value was null or not a byte, so the level properties are
                // refreshed on every dimming-curve event.
                RefreshLevelProperties(); 
            } 
            // Every extension receives every event, including the dimming-curve one, after
            // DimmingCurve has already been updated.
            foreach (var extension in extensions)
            { 
                extension.Value?.OnPropertyChanged(e);
            } 
        }

        public System.Collections.Generic.HashSet<Torverex.Dali.Engine.DaliRealBallastDeviceType> GetExtensionTypes()
        { 
            // A new set is built on each call, so changes the caller makes to it do not affect
            // extensions.
            System.Collections.Generic.HashSet<Torverex.Dali.Engine.DaliRealBallastDeviceType> types = new System.Collections.Generic.HashSet<Torverex.Dali.Engine.DaliRealBallastDeviceType>();
            foreach (var extension in extensions)
            { 
                types.Add(extension.Key); 
            } 
            return types; 
        }

        public void ApplyExtensions(System.Collections.Generic.List<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair> pairs)
        { 
            // Only the two enable keys are acted on, and their values are cast to bool; every
            // other key is skipped.
            foreach (Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair pair in pairs)
            { 
                if (pair.Key == Torverex.Dali.DaliDevicePropertyIds.ExtensionIdDt6Enabled) 
                { 
                    SetExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType.Dt6LedModules, (bool)pair.Value); 
                } 
                else if (pair.Key == Torverex.Dali.DaliDevicePropertyIds.ExtensionIdDt8Enabled) 
                { 
                    SetExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType.Dt8ColorControl, (bool)pair.Value); 
                } 
            } 
        }

        protected override void ApplyProperty(Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType dimmingCurve, TH propertySet, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair pair)
        { 
            if (pair == null || propertySet == null) return; 
            // The enable keys are handled here and never passed to the base, so they are never
            // looked up as properties.
            if (pair.Key == Torverex.Dali.DaliDevicePropertyIds.ExtensionIdDt6Enabled) 
            { 
                SetExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType.Dt6LedModules, (bool)pair.Value); 
                return; 
            } 
            if (pair.Key == Torverex.Dali.DaliDevicePropertyIds.ExtensionIdDt8Enabled) 
            { 
                SetExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType.Dt8ColorControl, (bool)pair.Value); 
                return; 
            } 
            base.ApplyProperty(dimmingCurve, propertySet, pair); 
        }

        private void RefreshLevelProperties()
        { 
            // Walks from the last scene back to minLevel and calls ach on each non-null entry.
            for (int index = levelProperties.Count - 1; index >= 0; index--) 
            { 
                levelProperties[index]?.ach(); 
            } 
        }

        private void SetExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType type, bool enabled)
        { 
            // true creates the extension if it is missing; false removes and disposes it if
            // present.
            if (enabled) 
            { 
                AddExtension(type); 
                return; 
            } 
            RemoveExtension(type); 
        }

        private void AddExtension(Torverex.Dali.Engine.DaliRealBallastDeviceType type)
        { 
            // Returning early keeps the existing instance and the properties it already
            // registered.
            if (extensions.ContainsKey(type)) 
                return; 
            switch (type) 
            { 
                case Torverex.Dali.Engine.DaliRealBallastDeviceType.Dt6LedModules: 
                    // Creating the DT6 extension registers its dimming-curve property in this
                    // ballast's property set.
                    extensions.Add(type, new DaliRealBallastDt6(this)); 
                    break; 
                case Torverex.Dali.Engine.DaliRealBallastDeviceType.Dt8ColorControl: 
                    extensions.Add(type, new DaliRealBallastDt8(this)); 
                    break; 
                // Any other device type adds nothing.
                default: 
                    break; 
            } 
        }
    } 
}
