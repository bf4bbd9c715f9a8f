using System.ComponentModel;

namespace Torverex.Dali.Model
{
    /// <summary>
    /// Defines possible types of curves available for adjusting the light intensity.
    /// </summary>
    public enum DaliBallastDimmingCurveType : byte
    {
        /// <summary>
        /// Light intensity is perceived non-linearly by human eyesight.
        /// </summary>
        [Description("Logarithmic")]
        Logarithmic = 0x00,
        /// <summary>
        /// This type of intensity systematically compensates the human non-linearity.
        /// Human perception follows the square function I^2.
        /// </summary>
        [Description("Linear")]
        Linear = 0x01
    }
}
