/*
 * Fades a ballast's light output over time and publishes each intermediate step as a color
 * visualization and a current level on the ballast. A Fade* call first freezes any running fade
 * into the target (InitFade), stores the new target, and derives a per-channel delta from the
 * previous target. PeriodicUpdate then interpolates current values linearly from the time
 * remaining until StopFadeTimeInMicros. A stop time of zero means no fade is running, and every
 * change to it is mirrored into the ballast's VarIsFadeRunning flag.
 */
using System;
using Torverex.Base.Exceptions;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    internal class DaliChannelFader
    {
        /// <summary>
        /// Selects the interpolation path: Luminance and Rgb interpolate the RGB channels, while
        /// Temperature and LuminanceAndTemperature interpolate color temperature and luminance.
        /// </summary>
        public enum ValueFadeMode
        {
            Luminance,
            Temperature,
            LuminanceAndTemperature,
            Rgb
        }

        private readonly DaliRealBallast m_ballast;
        private ValueFadeMode m_valueFadeMode;
        /// <summary>
        /// Absolute end of the running fade on the high resolution counter; zero means idle.
        /// </summary>
        private long m_stopFadeTimeInMicros;
        /// <summary>
        /// Divisor for the remaining fraction of the fade; it is only used when time remains, so a
        /// zero duration never reaches the division.
        /// </summary>
        private double m_fadeDurationInMs;

        /// <summary>
        /// Target, current and per-channel difference between the target and the fade's start
        /// values.
        /// </summary>
        private readonly DaliRgbTcLChannels m_targetValue = new DaliRgbTcLChannels();
        private readonly DaliRgbTcLChannels m_currentValue = new DaliRgbTcLChannels();
        private readonly DaliRgbTcLChannels m_deltaValue = new DaliRgbTcLChannels();
        /// <summary>
        /// Hue and saturation of the last color target, kept so that luminance-only fades recolor
        /// RGB without changing the hue.
        /// </summary>
        private double m_targetHue;
        private double m_targetSaturation;

        public DaliChannelFader(DaliRealBallast ballast)
        {
            m_valueFadeMode = ValueFadeMode.Luminance;
            m_ballast = ballast;

            // Seeds hue, saturation and target luminance from the default-constructed channels.
            DaliGeneric.RgbToHsl(m_targetValue.Red, m_targetValue.Green, m_targetValue.Blue, out m_targetHue, out m_targetSaturation, out m_targetValue.Luminance);
        }

        public double CurrentLuminance
        {
            get { return m_currentValue.LuminanceFromRgb; }
        }

        private long StopFadeTimeInMicros
        {
            get { return m_stopFadeTimeInMicros; }
            set
            {
                // Skipping equal values keeps the ballast flag from being rewritten on every
                // update.
                if (m_stopFadeTimeInMicros == value)
                    return;

                m_stopFadeTimeInMicros = value;
                m_ballast.VarIsFadeRunning = m_stopFadeTimeInMicros != 0;
            }
        }

        /// <summary>
        /// Current luminance (a 0..1 fraction, scaled to percent) mapped through the ballast's
        /// dimming curve to an arc level byte.
        /// </summary>
        public byte GetCurrentLuminanceByte()
        {
            return DaliGeneric.ConvertArcPercentToByte(
                m_ballast.CurrentDimmingCurve, m_currentValue.Luminance * 100, false);
        }

        public double GetCurrentLuminancePercent()
        {
            return m_currentValue.Luminance * 100;
        }

        public void FadeToLuminance(long startFadeTimeInMicros, long fadeDurationInMs, double luminance)
        {
            InitFade(startFadeTimeInMicros, fadeDurationInMs, ValueFadeMode.Luminance);

            // Snapshot of the target before it changes; it acts as the fade's start point for the
            // delta.
            var oldLChannels = new DaliRgbTcLChannels(m_targetValue);
            // When fading up from off, the start is raised to the ballast's minimum level, so the
            // fade begins at the minimum instead of at zero.
            if (m_targetValue.Luminance <= 0.0001d && luminance > 0)
            {
                var minimumPercent = DaliGeneric.ConvertArcByteToPercent(
                    m_ballast.CurrentDimmingCurve, m_ballast.PropObjMinLevel.Value, false) / 100d;
                oldLChannels.SetRgb(minimumPercent, minimumPercent, minimumPercent);
            }

            m_targetValue.SetLuminance(luminance);
            // Rebuilds RGB from the stored hue and saturation at the new luminance.
            m_targetValue.SetRgbByHsl(m_targetHue, m_targetSaturation, m_targetValue.Luminance);
            InitCurrentValue(oldLChannels);
        }

        public void FadeToTemperature(long startFadeTimeInMicros, long fadeDurationInMs, double temperature)
        {
            InitFade(startFadeTimeInMicros, fadeDurationInMs, ValueFadeMode.Temperature);

            var oldLChannels = new DaliRgbTcLChannels(m_targetValue);

            m_targetValue.SetTemperature(temperature);
            InitCurrentValue(oldLChannels);
        }

        public void FadeToLuminanceAndTemperature(long startFadeTimeInMicros, long fadeDurationInMs, double luminance, double temperature)
        {
            InitFade(startFadeTimeInMicros, fadeDurationInMs, ValueFadeMode.LuminanceAndTemperature);

            var oldLChannels = new DaliRgbTcLChannels(m_targetValue);
            // Same fade-up-from-off rule, but applied to the Luminance field, because this mode
            // interpolates luminance rather than RGB.
            if (m_targetValue.Luminance <= 0.0001d && luminance > 0)
            {
                var minimumPercent = DaliGeneric.ConvertArcByteToPercent(
                    m_ballast.CurrentDimmingCurve, m_ballast.PropObjMinLevel.Value, false) / 100d;
                oldLChannels.SetLuminance(minimumPercent);
            }

            m_targetValue.SetLuminanceAndTemperature(luminance, temperature);
            InitCurrentValue(oldLChannels);
        }

        public void FadeToRgb(long startFadeTimeInMicros, long fadeDurationInMs, double red, double green, double blue)
        {
            InitFade(startFadeTimeInMicros, fadeDurationInMs, ValueFadeMode.Rgb);

            var oldLChannels = new DaliRgbTcLChannels(m_targetValue);

            m_targetValue.SetRgb(red, green, blue);
            double hue = 0;
            double saturation = 0;
            double luminance = 0;
            // Only hue and saturation are kept, so later luminance fades keep this color; the
            // computed luminance is discarded.
            DaliGeneric.RgbToHsl(red, green, blue, out hue, out saturation, out luminance);
            m_targetHue = hue;
            m_targetSaturation = saturation;
            InitCurrentValue(oldLChannels);
        }

        public void StopFade()
        {
            // Freezes the currently interpolated value as the new target before marking the fade
            // as ended.
            UpdateChannelValues(true, false);

            StopFadeTimeInMicros = 0L;
        }

        /// <summary>
        /// Idle faders do nothing unless a change event is forced, which republishes the current
        /// state.
        /// </summary>
        public void PeriodicUpdate(bool forceChangeEvent)
        {
            //fade is over
            if (!forceChangeEvent && StopFadeTimeInMicros == 0)
            {
                return;
            }

            UpdateChannelValues(false, forceChangeEvent);
        }

        private double GetRestFadeTime()
        {
            var nowInMicros = HighResolutionCounter.Microseconds;
            if (nowInMicros >= StopFadeTimeInMicros)
            {
                // Once the end time has passed, the fade is marked finished here as a side effect,
                // which also clears the ballast's fade flag.
                StopFadeTimeInMicros = 0;
                return 0;
            }
            return TimeUtils.MicrosToMilliSeconds(StopFadeTimeInMicros - nowInMicros);
        }

        private void UpdateChannelValues(bool setAsTargetValue, bool forceChangeEvent)
        {
            //update
            if (!forceChangeEvent && StopFadeTimeInMicros == 0 && !setAsTargetValue)
            {
                return;
            }

            // Reading the remaining time may end the fade, but the values are still written once
            // more at the target because a zero remainder takes the speed-up branch.
            var remainingFadeTimeInMs = GetRestFadeTime();
            switch (m_valueFadeMode)
            {
                case ValueFadeMode.Luminance:
                    UpdateByRgbChannels(remainingFadeTimeInMs, setAsTargetValue, forceChangeEvent);
                    break;

                case ValueFadeMode.Temperature:
                    UpdateByTemperatureChannels(remainingFadeTimeInMs, setAsTargetValue, forceChangeEvent);
                    break;

                case ValueFadeMode.LuminanceAndTemperature:
                    UpdateByTemperatureChannels(remainingFadeTimeInMs, setAsTargetValue, forceChangeEvent);
                    break;

                case ValueFadeMode.Rgb:
                    UpdateByRgbChannels(remainingFadeTimeInMs, setAsTargetValue, forceChangeEvent);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateByRgbChannels(double restFadeTimeInMs, bool setAsTargetValue, bool forceChangeEvent)
        {
            // With no time left, the target is used exactly rather than through the formula.
            var speedUp = Math.Abs(restFadeTimeInMs) < Double.Epsilon;
            // Example: target red 0.8, start 0.2 gives delta 0.6; with 250 of 1000 ms remaining,
            // new red is 0.8 - 0.6 * 0.25 = 0.65.
            var newRed = speedUp
                ? m_targetValue.Red
                : (m_targetValue.Red - (m_deltaValue.Red * restFadeTimeInMs / m_fadeDurationInMs));

            var newGreen = speedUp
                ? m_targetValue.Green
                : (m_targetValue.Green - (m_deltaValue.Green * restFadeTimeInMs / m_fadeDurationInMs));

            var newBlue = speedUp
                ? m_targetValue.Blue
                : (m_targetValue.Blue - (m_deltaValue.Blue * restFadeTimeInMs / m_fadeDurationInMs));

            // Used by InitFade and StopFade: the interpolated point becomes the target, and hue
            // and saturation are recomputed from it so the next fade starts from here.
            if (setAsTargetValue)
            {
                m_targetValue.SetRgb(newRed, newGreen, newBlue);
                m_targetValue.Luminance = m_targetValue.LuminanceFromRgb;
                double hue = 0;
                double saturation = 0;
                double luminance = 0;
                DaliGeneric.RgbToHsl(newRed, newGreen, newBlue, out hue, out saturation, out luminance);
                m_targetHue = hue;
                m_targetSaturation = saturation;
            }

            m_currentValue.SetRgb(newRed, newGreen, newBlue);
            m_currentValue.Luminance = m_currentValue.LuminanceFromRgb;
            UpdateCurrentVisualization(newRed, newGreen, newBlue, forceChangeEvent);
        }

        private void UpdateCurrentVisualization(double red, double green, double blue, bool forceChangeEvent)
        {
            // The visualization is an ARGB value with alpha 0 and channels scaled from 0..1 to
            // 0..255; the single-channel color types show only that channel.
            switch ((DaliBallastColorType)m_ballast.PropObjBallastColorType.Value)
            {
                case DaliBallastColorType.RgbLightSource:
                case DaliBallastColorType.TunableWhite:
                case DaliBallastColorType.DimmingOnly:
                case DaliBallastColorType.Other:
                    m_ballast.PropObjArgbVisualization.SetValue(
                        DaliGeneric.ArgbToUInt(0, (byte)(red * 255), (byte)(green * 255), (byte)(blue * 255)),
                        DaliBaseProperty.ValueState.Confirmed, forceChangeEvent);
                    break;

                case DaliBallastColorType.LightColorWarmCool:
                    // Warm/cool types display one channel as a tinted white, with 255 on one side
                    // and 220 on the others.
                    m_ballast.PropObjArgbVisualization.SetValue(
                        DaliGeneric.ArgbToUInt(0, (byte)(red * 255), (byte)(red * 220), (byte)(red * 220)),
                        DaliBaseProperty.ValueState.Confirmed, forceChangeEvent);
                    break;

                case DaliBallastColorType.LightColorCoolWarm:
                    m_ballast.PropObjArgbVisualization.SetValue(
                        DaliGeneric.ArgbToUInt(0, (byte)(blue * 220), (byte)(blue * 220), (byte)(blue * 255)),
                        DaliBaseProperty.ValueState.Confirmed, forceChangeEvent);
                    break;

                case DaliBallastColorType.Red:
                    m_ballast.PropObjArgbVisualization.SetValue(
                        DaliGeneric.ArgbToUInt(0, (byte)(red * 255), 0, 0),
                        DaliBaseProperty.ValueState.Confirmed, forceChangeEvent);
                    break;

                case DaliBallastColorType.Green:
                    m_ballast.PropObjArgbVisualization.SetValue(
                        DaliGeneric.ArgbToUInt(0, 0, (byte)(green * 255), 0),
                        DaliBaseProperty.ValueState.Confirmed, forceChangeEvent);
                    break;

                case DaliBallastColorType.Blue:
                    m_ballast.PropObjArgbVisualization.SetValue(
                        DaliGeneric.ArgbToUInt(0, 0, 0, (byte)(blue * 255)),
                        DaliBaseProperty.ValueState.Confirmed, forceChangeEvent);
                    break;
            }

            // The ballast's current level is updated from the RGB-derived luminance, converted
            // through the dimming curve.
            m_ballast.UpdateCurrentLevelPropConsiderMinMax(DaliGeneric.ConvertArcPercentToByte(
                m_ballast.CurrentDimmingCurve, CurrentLuminance * 100, false));
        }

        private void UpdateByTemperatureChannels(double restFadeTimeInMs, bool setAsTargetValue, bool forceChangeEvent)
        {
            // This path uses a 0.1 ms threshold, so the last fraction of a millisecond already
            // snaps to the target.
            var speedUp = Math.Abs(restFadeTimeInMs) < 0.1;
            var newTemp = speedUp
                ? m_targetValue.Temperature
                : (m_targetValue.Temperature - (m_deltaValue.Temperature * restFadeTimeInMs / m_fadeDurationInMs));

            var newLum = speedUp
                ? m_targetValue.Luminance
                : (m_targetValue.Luminance - (m_deltaValue.Luminance * restFadeTimeInMs / m_fadeDurationInMs));

            if (setAsTargetValue)
            {
                m_targetValue.Luminance = newLum;
                m_targetValue.Temperature = newTemp;
            }

            double red, green, blue;
            // The temperature gives the base color, which is then scaled by the interpolated
            // luminance.
            DaliGeneric.BlackBodyColorTemperatureKelvinToRgb(newTemp, out red, out green, out blue);
            red *= newLum;
            green *= newLum;
            blue *= newLum;

            m_currentValue.SetRgb(red, green, blue);
            m_currentValue.SetLuminanceAndTemperature(newLum, newTemp);

            UpdateCurrentVisualization(red, green, blue, forceChangeEvent);
        }

        private void InitFade(long startFadeTimeInMicros, long fadeDurationInMs, ValueFadeMode valueFadeMode)
        {
            // Captures where a running fade currently is, so the new fade starts from that point
            // rather than from the old end value.
            UpdateChannelValues(true, false);

            m_valueFadeMode = valueFadeMode;
            m_fadeDurationInMs = fadeDurationInMs;
            // A zero duration leaves the stop time at zero, so InitCurrentValue applies the target
            // at once.
            StopFadeTimeInMicros = (Math.Abs(fadeDurationInMs) < Double.Epsilon) ? 0 : TimeUtils.AddMilliSecondsToMicros(startFadeTimeInMicros, fadeDurationInMs);
        }

        private void InitCurrentValue(DaliRgbTcLChannels oldLChannels)
        {
            //without fade
            if (StopFadeTimeInMicros == 0)
            {
                // Without a fade, the target is applied at once with no delta, and the update
                // publishes it immediately.
                m_currentValue.CopyFrom(m_targetValue);
                m_deltaValue.Reset();
                UpdateChannelValues(true, false);
                return;
            }
            // Delta between the new target and the start snapshot, which the update methods scale
            // by the remaining fraction of the fade.
            DaliRgbTcLChannels.Subtract(m_deltaValue, m_targetValue, oldLChannels);
        }
    }
}
