/*
 * Adds DT8 colour properties to the ballast's shared Properties collection: initial colour type,
 * RGBW interpretation mode, power-on and system-failure colour type and value, and sixteen
 * colour-temperature plus sixteen RGBW scenes. The scenes start in the IgnoreUpdate state. When
 * OnPropertyChanged sees the initial colour type change to 1, it moves the colour-temperature
 * scenes still in that state to Modified; a change to 3 does the same for the RGBW scenes.
 * SetRgbScenesPropState and SetColorTemperatueScenesPropState rewrite a whole scene group's state
 * without changing values, and Dispose disposes the scene properties of both lists.
 */
namespace Torverex.Dali.Engine
{
    using System.Collections.Generic;


    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    internal class DaliConfigBallastExtensionDt8 : DaliConfigBallastExtension
    {
        internal readonly DaliByteProperty PropObjDt8PowerOnColorType;
        internal readonly DaliUIntProperty PropObjDt8PowerOnColorValue;

        internal readonly DaliByteProperty PropObjDt8SystemFailureColorType;
        internal readonly DaliUIntProperty PropObjDt8SystemFailureColorValue;

        internal readonly DaliByteProperty PropObjDt8InitColorType;
        internal readonly DaliByteProperty PropObjDt8ColorRgbwInterpretationMode;

        /// <summary>
        /// Index i holds the scene whose SceneNo is i, for 0 to 15; the constructor fills both
        /// lists once and Dispose empties them.
        /// </summary>
        internal readonly List<DaliUIntProperty> PropObjColorRgbwScenes;
        internal readonly List<DaliUIntProperty> PropObjColorTcScenes;

        /// <summary>
        /// Both lists must exist before the Create calls, which fill only an empty list;
        /// colour-temperature scenes are created before RGBW scenes.
        /// </summary>
        internal DaliConfigBallastExtensionDt8(DaliConfigBallast @base)
            : base(@base)
        {
            // DT8 -Specific -Initial -----------------
            this.PropObjDt8InitColorType = new DaliByteProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8InitColorType, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFF, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.Low);
            // Unlike the other DT8 properties, it starts in the Confirmed state with no update
            // priority and a start value of 0x00.
            this.PropObjDt8ColorRgbwInterpretationMode = new DaliByteProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode, DaliBaseProperty.ValueState.Confirmed, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0x00, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.None);

            // DT8 -Specific -PowerOn -----------------
            this.PropObjDt8PowerOnColorType = new DaliByteProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorType, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0x00, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.Highest);
            // Colour values start at 0xFFFFFF, inside the full 32-bit range of a packed RGBW value.
            this.PropObjDt8PowerOnColorValue = new DaliUIntProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorValue, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFFFFFF, 0x00, 0xFFFFFFFF, DaliBaseProperty.UpdatePriority.Highest);

            // DT8 -Specific -SystemFailure -----------------
            this.PropObjDt8SystemFailureColorType = new DaliByteProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorType, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0x00, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.Highest);
            // Mirrors the power-on colour value: it starts at 0xFFFFFF, spans the full uint range
            // and has Highest priority.
            this.PropObjDt8SystemFailureColorValue = new DaliUIntProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFFFFFF, 0x00, 0xFFFFFFFF, DaliBaseProperty.UpdatePriority.Highest);

            // DT8 -Scenes -----------------
            this.PropObjColorRgbwScenes = new List<DaliUIntProperty>();
            this.PropObjColorTcScenes = new List<DaliUIntProperty>();

            this.CreateColorTcScenes();
            this.CreateColorRgbwafScenes();
        }

        /// <summary>
        /// Disposes the colour-temperature scenes and then the RGBW scenes, in the order they were
        /// created; afterwards both lists are empty.
        /// </summary>
        public override void Dispose()
        {
            this.DisposeColorTcScenes();
            this.DisposeColorRgbwafScenes();
        }

        /// <summary>
        /// Clearing after disposal drops the references, so a later call finds an empty list and
        /// disposes nothing a second time.
        /// </summary>
        private void DisposeColorRgbwafScenes()
        {
            foreach (DaliUIntProperty scene in this.PropObjColorRgbwScenes)
            {
                scene.Dispose();
            }

            this.PropObjColorRgbwScenes.Clear();
        }

        private void DisposeColorTcScenes()
        {
            foreach (DaliUIntProperty scene in this.PropObjColorTcScenes)
            {
                scene.Dispose();
            }

            this.PropObjColorTcScenes.Clear();
        }

        /// <summary>
        /// Only the initial colour type id is handled. A value of 1 prepares the colour-temperature
        /// scenes, 3 prepares the RGBW scenes, and any other value, such as 0 or 2, does nothing.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            // Umschalten von dimmen auf Color
            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8InitColorType)
            {
                // A boxed byte is expected here: a value of another type throws
                // InvalidCastException and null throws NullReferenceException.
                if ((byte)e.Value == 1)
                {
                    this.InitColorTemperatureType();
                }
                else if ((byte)e.Value == 3)
                {
                    this.InitColorRgbwafType();
                }
            }
        }

        /// <summary>
        /// Writes each RGBW scene's own current value back with the given state, so only the state
        /// changes; the third SetValue argument is true here, while the init methods pass false.
        /// </summary>
        internal void SetRgbScenesPropState(DaliBaseProperty.ValueState state)
        {
            foreach (DaliUIntProperty scene in this.PropObjColorRgbwScenes)
            {
                uint value = scene.Value;
                scene.SetValue(value, state, true);
            }
        }

        /// <summary>
        /// Does the same as SetRgbScenesPropState, but for the colour-temperature scenes.
        /// </summary>
        internal void SetColorTemperatueScenesPropState(DaliBaseProperty.ValueState state)
        {
            foreach (DaliUIntProperty scene in this.PropObjColorTcScenes)
            {
                uint value = scene.Value;
                scene.SetValue(value, state, true);
            }
        }

        internal void InitColorTemperatureType()
        {
            this.InitColorTcScenes();
        }

        private void InitColorRgbwafType()
        {
            this.InitColorRgbwafScenes();
        }

        /// <summary>
        /// Only scenes still in IgnoreUpdate change: they get uint.MaxValue, their start value,
        /// with state Modified. A scene in any other state is left as it is.
        /// </summary>
        private void InitColorRgbwafScenes()
        {
            foreach (DaliUIntProperty scene in this.PropObjColorRgbwScenes)
            {
                if (scene.State == DaliBaseProperty.ValueState.IgnoreUpdate)
                {
                    scene.SetValue(uint.MaxValue, DaliBaseProperty.ValueState.Modified, false);
                }
            }
        }

        /// <summary>
        /// Applies the same rule to the colour-temperature scenes, writing 0xFFFF, the top of their
        /// 0x01..0xFFFF range.
        /// </summary>
        private void InitColorTcScenes()
        {
            foreach (DaliUIntProperty scene in this.PropObjColorTcScenes)
            {
                if (scene.State == DaliBaseProperty.ValueState.IgnoreUpdate)
                {
                    scene.SetValue(0xFFFF, DaliBaseProperty.ValueState.Modified, false);
                }
            }
        }

        /// <summary>
        /// The Count check makes a repeated call a no-op. Each id is PropIdDt8ColorRgbwSceneX
        /// combined with the index, SceneNo holds the index as a byte, and each value starts at
        /// uint.MaxValue with the full uint range.
        /// </summary>
        private void CreateColorRgbwafScenes()
        {
            if (this.PropObjColorRgbwScenes.Count == 0)
            {
                for (var i = 0; i < 16; i++)
                {
                    this.PropObjColorRgbwScenes.Add(new DaliUIntProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + i, DaliBaseProperty.ValueState.IgnoreUpdate, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, uint.MaxValue, 0x00, uint.MaxValue, DaliBaseProperty.UpdatePriority.Lowest, 0, false, 0xFF, new Dictionary<string, object>
                    {
                        {
                            "SceneNo", (byte)i
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Works like the RGBW scenes, but limits values to 0x01..0xFFFF with a start of 0xFFFF,
        /// and uses Std1Dt8GetColorTemperatureScene as the second command sequence type where the
        /// RGBW scenes use None.
        /// </summary>
        private void CreateColorTcScenes()
        {
            if (this.PropObjColorTcScenes.Count == 0)
            {
                for (var i = 0; i < 16; i++)
                {
                    this.PropObjColorTcScenes.Add(new DaliUIntProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + i, DaliBaseProperty.ValueState.IgnoreUpdate, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetColorTemperatureScene, 0xFFFF, 0x01, 0xFFFF, DaliBaseProperty.UpdatePriority.Lowest, 0, false, 0xFF, new Dictionary<string, object>
                    {
                        {
                            "SceneNo", (byte)i
                        }
                    }));
                }
            }
        }
    }
}
