/*
 * Adds DT8 colour-control properties to the owning ballast's property set when created: power-on,
 * system-failure and init colour types and values, an RGBW interpretation mode, sixteen RGBW
 * scenes and sixteen colour-temperature scenes. Scene entries start in state LH.QH.J.
 * SetRgbwScenesState and SetTemperatureScenesState rewrite each scene's current value with a new
 * state. When InitColorType changes to 1 or 3, the temperature or RGBW scenes still in state J are
 * reset to their maximum value with state D. Dispose disposes both scene lists and empties them.
 */
using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// Manages the real ballast DT8 properties
    /// </summary>
    internal sealed class DaliRealBallastDt8 : DaliRealBallastDtX
    {
        /// <summary>
        /// Power-on color type property
        /// </summary>
        internal readonly DX powerOnColorType;

        /// <summary>
        /// Power-on color value property
        /// </summary>
        internal readonly ZW powerOnColorValue;

        /// <summary>
        /// System failure color type property
        /// </summary>
        internal readonly DX systemFailureColorType;

        /// <summary>
        /// System failure color value property
        /// </summary>
        internal readonly ZW systemFailureColorValue;

        /// <summary>
        /// Initialized color type property
        /// </summary>
        internal readonly DX initColorType;

        /// <summary>
        /// Color rgbw interpretation type property
        /// </summary>
        internal readonly DX rgbwInterpretationMode;

        /// <summary>
        /// Color presets type (rgbw)
        /// </summary>
        internal readonly List<ZW> rgbwScenes;

        /// <summary>
        /// Color presets type (temperature kelvin)
        /// </summary>
        internal readonly List<ZW> temperatureScenes;

        /// <summary>
        /// Creates a new real DT8 instance
        /// </summary>
        /// <param name="ballast">A common ballast instance</param>
        internal DaliRealBallastDt8(DaliRealBallast ballast)
            : base(ballast) 
        { 
            // The init colour type defaults to 255 and is registered with LH.XH.S.
            initColorType = new DX(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8InitColorType, LH.QH.K, UX.EX.None, UX.EX.None, 255, 0, 255, LH.XH.S, 0u, false, byte.MaxValue, null);
            // Unlike the other properties here, this one is created with LH.QH.S as its state
            // argument.
            rgbwInterpretationMode = new DX(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode, LH.QH.S, UX.EX.None, UX.EX.None, 0, 0, 255, LH.XH.K, 0u, false, byte.MaxValue, null);
            powerOnColorType = new DX(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8PowerOnColorType, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 255, LH.XH.F, 0u, false, byte.MaxValue, null);
            // The default 16777215 lies inside the full 32-bit range of a packed RGBW value.
            powerOnColorValue = new ZW(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8PowerOnColorValue, LH.QH.K, UX.EX.None, UX.EX.None, 16777215u, 0u, uint.MaxValue, LH.XH.F, 0u, false, byte.MaxValue, null);
            // Uses the same 0–255 range and LH.XH.F as the power-on colour type.
            systemFailureColorType = new DX(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8SystemFailureColorType, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 255, LH.XH.F, 0u, false, byte.MaxValue, null);
            systemFailureColorValue = new ZW(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue, LH.QH.K, UX.EX.None, UX.EX.None, 16777215u, 0u, uint.MaxValue, LH.XH.F, 0u, false, byte.MaxValue, null);
            // Both lists must exist before the Create methods run, because those methods add to
            // them. Temperature scenes are created first, then RGBW scenes.
            rgbwScenes = new List<ZW>(); 
            temperatureScenes = new List<ZW>(); 
            CreateTemperatureScenes(); 
            CreateRgbwScenes(); 
        }

        /// <inheritdoc/>
        public override void Dispose() 
        { 
            // Each helper clears its list after disposing it, so a second Dispose call finds empty
            // lists and does nothing.
            DisposeTemperatureScenes(); 
            DisposeRgbwScenes(); 
        }

        private void DisposeRgbwScenes()
        { 
            foreach (ZW scene in rgbwScenes)
            { 
                scene.Dispose(); 
            } 
            rgbwScenes.Clear(); 
        }

        private void DisposeTemperatureScenes()
        { 
            foreach (ZW scene in temperatureScenes)
            { 
                scene.Dispose(); 
            } 
            temperatureScenes.Clear(); 
        }

        /// <inheritdoc/>
        public override void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs e)
        { 
            // Only InitColorType events are handled. All others are ignored, including the DT6
            // events the ballast forwards.
            if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt8InitColorType) 
            { 
                // Expects e.Value to be a boxed byte. Value 1 resets the temperature scenes, value
                // 3 resets the RGBW scenes, and any other value does nothing.
                if ((byte)e.Value == 1)
                { 
                    ResetTemperatureScenes(); 
                    return; 
                } 
                if ((byte)e.Value == 3) 
                { 
                    ResetRgbwScenes(); 
                } 
            } 
        }

        internal void SetRgbwScenesState(LH.QH state)
        { 
            foreach (ZW scene in rgbwScenes)
            { 
                // The current value is written back unchanged, so only the scene's state changes,
                // with the third argument set to true.
                uint value = scene.get_L();
                scene.L(value, state, true, default(System.Guid));
            } 
        }

        internal void SetTemperatureScenesState(LH.QH state)
        { 
            foreach (ZW scene in temperatureScenes)
            { 
                uint value = scene.get_L(); 
                scene.L(value, state, true, default(System.Guid)); 
            } 
        }

        /// <summary>
        /// Internal, so code outside this class can trigger the reset; it only delegates.
        /// </summary>
        internal void ResetTemperatureScenes()
        { 
            ResetPendingTemperatureScenes(); 
        }

        private void ResetRgbwScenes()
        { 
            ResetPendingRgbwScenes(); 
        }

        private void ResetPendingRgbwScenes()
        { 
            foreach (ZW scene in rgbwScenes)
            { 
                // The cast to LH selects the state getter; ZW's own get_L returns the uint value,
                // as the Set methods show.
                if (((LH)scene).get_L() == LH.QH.J)
                { 
                    // uint.MaxValue equals the RGBW scenes' default, and the third argument is
                    // false here, unlike in SetRgbwScenesState.
                    scene.L(uint.MaxValue, LH.QH.D, false, default(System.Guid));
                } 
            } 
        }

        private void ResetPendingTemperatureScenes()
        { 
            foreach (ZW scene in temperatureScenes) 
            { 
                if (((LH)scene).get_L() == LH.QH.J) 
                { 
                    // 65535 equals both the default and the upper bound of the temperature scenes.
                    scene.L(65535u, LH.QH.D, false, default(System.Guid)); 
                } 
            } 
        }

        private void CreateRgbwScenes()
        { 
            // The empty-list guard stops a repeated call from registering duplicate scenes.
            if (rgbwScenes.Count == 0) 
            { 
                for (int i = 0; i < 16; i++) 
                { 
                    // The ids are PropIdDt8ColorRgbwSceneX plus the index; i = 15 gives the suffix
                    // "15". Each scene accepts the full uint range, defaults to uint.MaxValue and
                    // carries its byte index under the same QBY.K(8683) key used by the ballast's
                    // level scenes.
                    rgbwScenes.Add(new ZW(ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + i.ToString(), LH.QH.J, UX.EX.None, UX.EX.None, uint.MaxValue, 0u, uint.MaxValue, LH.XH.M, 0u, false, byte.MaxValue, new Dictionary<string, object> { [QBY.K(8683)] = (byte)i })); 
                } 
            } 
        }

        private void CreateTemperatureScenes()
        { 
            if (temperatureScenes.Count == 0) 
            { 
                for (int i = 0; i < 16; i++) 
                { 
                    // These scenes accept 1–65535 and default to 65535. Unlike the RGBW scenes,
                    // they pass UX.EX.Std1Dt8GetColorTemperatureScene as the fifth argument.
                    temperatureScenes.Add(new ZW(ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + i.ToString(), LH.QH.J, UX.EX.None, UX.EX.Std1Dt8GetColorTemperatureScene, 65535u, 1u, 65535u, LH.XH.M, 0u, false, byte.MaxValue, new Dictionary<string, object> { [QBY.K(8683)] = (byte)i })); 
                } 
            } 
        }
    }
}
