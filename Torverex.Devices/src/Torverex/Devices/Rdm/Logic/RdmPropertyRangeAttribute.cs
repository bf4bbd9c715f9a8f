using System;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Holds the minimum and maximum value of an RDM property.
    /// </summary>
    public class RdmPropertyRangeAttribute
    {
        /// <summary>
        /// Bounds are stored as given: no check that min is at most max, and either may be null.
        /// </summary>
        private readonly IComparable m_Min;
        private readonly IComparable m_Max;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="min">Minimum value.</param>
        /// <param name="max">Maximum value.</param>
        public RdmPropertyRangeAttribute(System.IComparable min, System.IComparable max)
        {
            m_Min = min;
            m_Max = max;
        }

        /// <summary>
        /// Callers compare through IComparable, so both bounds should be of the same runtime type.
        /// </summary>
        public System.IComparable Min
        {
            get { return m_Min; }
        }

        public System.IComparable Max
        {
            get { return m_Max; }
        }

    }
}
