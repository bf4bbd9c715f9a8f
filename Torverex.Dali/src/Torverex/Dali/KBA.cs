/*
 * Holds a double-valued property on top of HZ. It keeps a minimum, a maximum and a list of
 * exceptional values. Every value written through DoubleValue, RawDoubleValue, the bound-changing
 * O or the value-setting O overloads is first passed to HZ.O together with those three, and only
 * then reaches the base accessors. Equality is tolerance-based through H, and P copies the value
 * over from another KBA.
 */
namespace Torverex.Dali
{
    internal sealed class KBA : HZ
    {
        /// <summary>
        /// Lower bound handed to HZ.O on every write; O(first, second) keeps it at or below
        /// maxValue.
        /// </summary>
        private double minValue;
        private double maxValue;
        /// <summary>
        /// Null until assigned; it is forwarded as-is to HZ.O on each write.
        /// </summary>
        private System.Collections.Generic.List<double> exceptionalValues;
        /// <summary>
        /// Tolerance used by W: two values count as equal when they differ by less than this
        /// amount.
        /// </summary>
        public double H = 1E-05;
        /// <summary>
        /// The base receives a value already passed through HZ.O with min and max but with no
        /// exceptional values. MinValue and MaxValue are only set once the base constructor has
        /// run.
        /// </summary>
        public KBA(OW owner, string name, HZ.NW state, VN.JN getterType, VN.JN setterType, double value, double min, double max, HZ.SW priority, uint id, bool flag, System.Collections.Generic.Dictionary<string, object> attributes = null, double epsilon = 1E-05) : base(owner, name, state, getterType, setterType, HZ.O<double>(value, min, max, default), priority, id, flag, attributes)
        {
            H = epsilon;
            MinValue = min;
            MaxValue = max;
        }
        /// <summary>
        /// Unbounded variant: the base receives the raw value, and it is then re-applied through
        /// DoubleValue once the bounds are set to the full double range.
        /// </summary>
        public KBA(string name, double value, HZ.SW priority, uint id, bool flag, System.Collections.Generic.Dictionary<string, object> attributes = null, double epsilon = 1E-05) : base(null, name, HZ.NW.H, VN.JN.H, VN.JN.H, value, priority, id, flag, attributes)
        {
            H = epsilon;
            MinValue = double.MinValue;
            MaxValue = double.MaxValue;
            // Goes through HZ.O a second time, now with the stored bounds and ExceptionalValues,
            // which is still null at this point.
            DoubleValue = HZ.O<double>(value, MinValue, MaxValue, ExceptionalValues);
        }

        public double MinValue
        {
            get
            {
                return minValue;
            }
            private set
            {
                minValue = value;
            }
        }

        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            private set
            {
                maxValue = value;
            }
        }

        /// <summary>
        /// Reads the base value through get_V and converts it; writes are passed through HZ.O
        /// before set_V.
        /// </summary>
        public double DoubleValue
        {
            get
            {
                return System.Convert.ToDouble(((HZ)this).get_V());
            }
            set
            {
                set_V(HZ.O<double>(value, MinValue, MaxValue, ExceptionalValues));
            }
        }

        /// <summary>
        /// Same handling as DoubleValue but through the base's get_O/set_O pair.
        /// </summary>
        public double RawDoubleValue
        {
            get
            {
                return System.Convert.ToDouble(((HZ)this).get_O());
            }
            set
            {
                set_O(HZ.O<double>(value, MinValue, MaxValue, ExceptionalValues));
            }
        }
        public System.Collections.Generic.List<double> ExceptionalValues
        {
            get
            {
                return exceptionalValues;
            }
            set
            {
                exceptionalValues = value;
            }
        }
        /// <summary>
        /// Accepts the bounds in either order: O(10, 2) and O(2, 10) both give MinValue 2 and
        /// MaxValue 10.
        /// </summary>
        public void O(double first, double second)
        {
            MinValue = first < second ? first : second;
            MaxValue = first < second ? second : first;
            // Re-applies the current value with the new bounds, so a value stored under the old
            // range is passed through HZ.O again.
            DoubleValue = HZ.O<double>(DoubleValue, MinValue, MaxValue, ExceptionalValues);
        }
        /// <summary>
        /// Only another KBA can match. The comparison uses this instance's H, so two instances with
        /// different tolerances can give different answers depending on which one is asked.
        /// Example: with H 1E-05, the values 1.000001 and 1.000005 differ by 4E-06 and match.
        /// </summary>
        public override bool W(object other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }
            KBA property = (KBA)other;
            return System.Math.Abs(DoubleValue - property.DoubleValue) < H;
        }
        /// <summary>
        /// Stores the value after HZ.O, together with the given state, through the base O(object,
        /// state, flag) overload.
        /// </summary>
        public void O(double value, HZ.NW state, bool flag = false)
        {
            O((object)HZ.O<double>(value, MinValue, MaxValue, ExceptionalValues), state, flag);
        }
        public void O(double value, bool flag = false)
        {
            // Keeps the property's present state by reading it back and passing it along with the
            // new value.
            HZ.NW state = ((HZ)this).get_O();
            O(value, state, flag);
        }
        public override void L(System.Collections.Generic.List<byte> server)
        {
        }
        /// <summary>
        /// A null argument throws. A non-KBA argument is silently ignored. The copied value goes
        /// through this instance's DoubleValue setter, so this instance's bounds apply to it.
        /// </summary>
        public override void P(HZ other)
        {
            if (other == null)
            {
                throw new System.ArgumentNullException(XIA.H(6732));
            }
            KBA property = other as KBA;
            if (property != null)
            {
                DoubleValue = property.DoubleValue;
            }
        }
    }
}
