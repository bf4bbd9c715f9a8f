namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Dimming curve of a DT6 (LED) control gear, as stored by SELECT DIMMING CURVE (IEC 62386-207).
    /// </summary>
    public enum DaliDimmingCurveType : byte
    {
        /// <summary>Standard (logarithmic) dimming curve.</summary>
        Log = 0,

        /// <summary>Linear dimming curve.</summary>
        Linear = 1
    }
}
