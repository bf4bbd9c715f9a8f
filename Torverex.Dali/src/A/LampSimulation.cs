/*
 * Simulates a lamp's visible output as it fades between states, and drives the colour
 * visualisation and arc level on the EI it was built with. Three KW records carry the state:
 * _target is where the lamp is heading, _current is what is shown now, and _delta is used to
 * interpolate between them. Their vs, vt and vu are read as red, green and blue, vv as colour
 * temperature and vw as level. Each Set or Dim call first commits any running fade and records the
 * new target. It then either jumps there at once or leaves Update to interpolate until EndTime
 * passes on the microsecond clock.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A
{
    internal sealed class LampSimulation
    {
        public enum AnimationType
        {
            Level = 0,
            Dim = 1,
            ColorTemperature = 2,
            Rgb = 3
        }

        private readonly EI _lamp;

        /// <summary>
        /// component active state & chromaticity coordinates.
        /// </summary>
        private readonly KW _target = new KW();

        /// <summary>
        /// external component active state (dynamic stage).
        /// </summary>
        private readonly KW _current = new KW();


        /// <summary>
        ///  internal component active state (stage change delta)
        /// </summary>
        private readonly KW _delta = new KW();

        /// <summary>
        /// normalized chromaticity coordinate X
        /// </summary>
        private double _chromaticityX;

        /// <summary>
        /// normalized chromaticity coordinate Y
        /// </summary>
        private double _chromaticityY;

        /// <summary>
        /// type of animated stage
        /// </summary>
        private AnimationType _animationType;

        /// <summary>
        /// time to reach the final translation
        /// </summary>
        private long _endTime;

        /// <summary>
        /// animation time
        /// </summary>
        private double _animationTime;

        /// <summary>
        /// Seeds the chromaticity coordinates and _target.vw from the target's vs/vt/vu through
        /// DaliGeneric.K, so SetLevel has coordinates to reapply even before any colour is set.
        /// </summary>
        public LampSimulation(EI lamp)
        {
            _animationType = AnimationType.Level;
            _lamp = lamp;
            DaliGeneric.K(_target.vs, _target.vt, _target.vu, out _chromaticityX, out _chromaticityY, out _target.vw);
        }

        /// <summary>
        /// Reads _current.K. ShowColor converts this value to the arc byte it passes to the lamp.
        /// </summary>
        public double Intensity => _current.K;

        private long EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                // Writes only on a change, and mirrors whether a fade is running into _lamp.FY:
                // true for any nonzero end time, false once it is cleared.
                if (_endTime == value)
                {
                    return;
                }
                _endTime = value;
                _lamp.FY = _endTime != 0L;
            }
        }

        public byte GetArc()
        {
            // Converts the current level (vw, 0..1) to percent, then to an arc byte through the
            // lamp's current dimming curve.
            return DaliGeneric.ConvertArcPercentToByte(_lamp.CurrentDimmingCurve, _current.vw*100.0, false);
                                           
        }

        public double GetLevelPercent()
        {
            return _current.vw * 100.0;
        }

        public void SetLevel(long now, long fadeTime, double level)
        {
            StartAnimation(now, fadeTime, AnimationType.Level);
            var start = new KW(_target);
            // When the target is effectively off (level at most 0.0001) and the new level is above
            // zero, the fade starts from the arc byte at _lamp.O.L rather than from the stored
            // target. That byte is converted through the dimming curve to a 0..1 fraction, and all
            // three start channels get that fraction.
            if (_target.vw <= 1.0E-4 && level > 0.0)
            {
                var startLevel = DaliGeneric.ConvertArcByteToPercent(_lamp.CurrentDimmingCurve, 
                                      _lamp.O.L, false) / 100.0;
                start.M(startLevel, startLevel, startLevel);
            }

            _target.S(level);
            // Re-applies the stored chromaticity coordinates together with the new level.
            _target.O(_chromaticityX, _chromaticityY, _target.vw);
            SetStart(start);
        }

        public void Dim(long now, long fadeTime, double delta)
        {
            StartAnimation(now, fadeTime, AnimationType.Dim);
            var start = new KW(_target);
            _target.D(delta);
            SetStart(start);
        }

        public void SetColorTemperature(long now, long fadeTime, double level, double colorTemperature)
        {
            StartAnimation(now, fadeTime, AnimationType.ColorTemperature);
            var start = new KW(_target);
            // Same off-to-on rule as SetLevel, but only the start level is set.
            if (_target.vw <= 1.0E-4 && level > 0.0)
            {
                var startLevel = DaliGeneric.ConvertArcByteToPercent(_lamp.CurrentDimmingCurve, _lamp.O.L, false) / 100.0;
                start.S(startLevel);
            }

            _target.K(level, colorTemperature);
            SetStart(start);
        }

        public void SetRgb(long now, long fadeTime, double red, double green, double blue)
        {
            StartAnimation(now, fadeTime, AnimationType.Rgb);
            var start = new KW(_target);
            _target.M(red, green, blue);
            // Only the chromaticity coordinates are kept from DaliGeneric.K; its third output is
            // discarded.
            DaliGeneric.K(red, green, blue, out var x, out var y, out _);
            _chromaticityX = x;
            _chromaticityY = y;
            SetStart(start);
        }

        public void Finish()
        {
            // Commits whatever point the fade has reached, then clears EndTime so Update stops
            // animating.
            Animate(true, false);
            EndTime = 0L;
        }

        public void Update(bool force)
        {
            // Without force, an idle lamp is not redrawn. Force is passed on as the trigger flag,
            // which redraws even when no fade runs.
            if (!force && EndTime == 0L)
            {
                return;
            }
            Animate(false, force);
        }

        private double GetRemainingMilliseconds()
        {
            var now = HighResolutionCounter.Microseconds;
            // Once the deadline has passed, EndTime is cleared and 0 is returned. The animate
            // methods treat 0 as finished and snap to the target.
            if (now >= EndTime)
            {
                EndTime = 0L;
                return 0.0;
            }
            return Torverex.Base.Utils.TimeUtils.MicrosToMilliSeconds(EndTime - now);
        }

        private void Animate(bool commit, bool trigger)
        {
            // Nothing is redrawn when idle unless the caller commits or triggers.
            if (!trigger && EndTime == 0L && !commit)
            {
                return;
            }
            var remaining = GetRemainingMilliseconds();
            switch (_animationType)
            {
                // Level fades are drawn through the RGB path, and Dim fades through the
                // colour-temperature path.
                case AnimationType.Level:
                    AnimateRgb(remaining, commit, trigger);
                    return;
                case AnimationType.Dim:
                    AnimateColorTemperature(remaining, commit, trigger);
                    return;
                case AnimationType.ColorTemperature:
                    AnimateColorTemperature(remaining, commit, trigger);
                    return;
                case AnimationType.Rgb:
                    AnimateRgb(remaining, commit, trigger);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AnimateRgb(double remaining, bool commit, bool trigger)
        {
            // Each channel is interpolated back from the target by the share of the fade still
            // remaining. With target 1.0, delta 0.4, a 1000 ms fade and 250 ms left, red = 1.0 -
            // 0.4*250/1000 = 0.9. With nothing left, the exact target is used.
            var finished = Math.Abs(remaining) < double.Epsilon;
            var red = finished ? _target.vs : _target.vs - _delta.vs*remaining/_animationTime;
            var green = finished ? _target.vt : _target.vt - _delta.vt*remaining/_animationTime;
            var blue = finished ? _target.vu : _target.vu - _delta.vu*remaining/_animationTime;
            // Committing writes the reached colour into the target and recomputes its level from
            // _target.K and its chromaticity coordinates, so a later fade starts from here.
            if (commit)
            {
                _target.M(red, green, blue);
                _target.vw = _target.K;
                DaliGeneric.K(red, green, blue, out var x, out var y, out _);
                _chromaticityX = x;
                _chromaticityY = y;
            }
            _current.M(red, green, blue);
            ShowColor(red, green, blue, trigger);
        }

        private void ShowColor(double red, double green, double blue, bool trigger)
        {
            // Channels in 0..1 become bytes by multiplying and truncating. The white types tint a
            // single channel, so WarmWhite with red 0.5 gives (127, 110, 110). Ballast types not
            // listed leave the visualisation unchanged but still update the arc below.
            switch ((DaliBallastColorType) _lamp.py.L)
            {
                case DaliBallastColorType.Undefined:
                case DaliBallastColorType.Rgb:
                case DaliBallastColorType.Rgbw:
                case DaliBallastColorType.Rgba:
                    _lamp.PropObjArgbVisualization.L(DaliGeneric.ArgbToUInt(0, (byte) (red*255.0), (byte) (green*255.0), (byte) (blue*255.0)), LH.QH.S, trigger);
                    break;
                case DaliBallastColorType.WarmWhite:
                    _lamp.PropObjArgbVisualization.L(DaliGeneric.ArgbToUInt(0, (byte) (red*255.0), (byte) (red*220.0), (byte) (red*220.0)), LH.QH.S, trigger);
                    break;
                case DaliBallastColorType.CoolWhite:
                    _lamp.PropObjArgbVisualization.L(DaliGeneric.ArgbToUInt(0, (byte) (blue*220.0), (byte) (blue*220.0), (byte) (blue*255.0)), LH.QH.S, trigger);
                    break;
                case DaliBallastColorType.Red:
                    _lamp.PropObjArgbVisualization.L(DaliGeneric.ArgbToUInt(0, (byte) (red*255.0), 0, 0), LH.QH.S, trigger);
                    break;
                case DaliBallastColorType.Green:
                    _lamp.PropObjArgbVisualization.L(DaliGeneric.ArgbToUInt(0, 0, (byte) (green*255.0), 0), LH.QH.S, trigger);
                    break;
                case DaliBallastColorType.Blue:
                    _lamp.PropObjArgbVisualization.L(DaliGeneric.ArgbToUInt(0, 0, 0, (byte) (blue*255.0)), LH.QH.S, trigger);
                    break;
            }
            // The arc sent to the lamp comes from Intensity, not from the colour channels.
            _lamp.SY(DaliGeneric.ConvertArcPercentToByte(_lamp.CurrentDimmingCurve, Intensity*100.0, false));
        }

        private void AnimateColorTemperature(double remaining, bool commit, bool trigger)
        {
            // Uses a 0.1 ms tolerance to decide the fade is over, looser than the RGB path.
            var finished = Math.Abs(remaining) < 0.1;
            var temperature = finished ? _target.vv : _target.vv - _delta.vv*remaining/_animationTime;
            var level = finished ? _target.vw : _target.vw - _delta.vw*remaining/_animationTime;
            if (commit)
            {
                _target.vw = level;
                _target.vv = temperature;
            }
            // The black-body colour for the temperature is scaled by the level, so a level of 0.5
            // halves each channel.
            DaliGeneric.BlackBodyColorTemperatureKelvinToRgb(temperature, out var red, out var green, out var blue);
            red *= level;
            green *= level;
            blue *= level;
            _current.M(red, green, blue);
            _current.K(level, temperature);
            ShowColor(red, green, blue, trigger);
        }

        private void StartAnimation(long now, long fadeTime, AnimationType type)
        {
            // Commits the fade in progress first, so the new fade starts from where the lamp
            // visibly is.
            Animate(true, false);
            _animationType = type;
            _animationTime = fadeTime;
            // A zero fade time leaves EndTime at 0, which SetStart treats as an immediate jump.
            // Otherwise the deadline is now plus fadeTime milliseconds on the microsecond clock.
            // _animationTime keeps the fade length in milliseconds to match
            // GetRemainingMilliseconds.
            EndTime = Math.Abs(fadeTime) < double.Epsilon ? 0L : Torverex.Base.Utils.TimeUtils.AddMilliSecondsToMicros(now, fadeTime);
        }

        private void SetStart(KW start)
        {
            // Without a running fade, the target is copied into _current, _delta is reset through
            // D, and the target is committed and drawn at once.
            if (EndTime == 0L)
            {
                _current.K(_target);
                _delta.D();
                Animate(true, false);
                return;
            }
            // With a fade running, _delta is filled by KW.M from _target and the start state,
            // ready for interpolation on later updates.
            KW.M(_delta, _target, start);
        }
    }
}
