namespace A
{
    /// <summary>
    /// An element of the memory model, represented by an addressable byte.
    /// </summary>
    internal sealed class OWP
    {
        //// Private members

        /// <summary>
        /// The read only flag.
        /// </summary>
        private bool readOnly;

        /// <summary>
        /// The modified flag.
        /// </summary>
        private bool modified;

        /// <summary>
        /// The value.
        /// </summary>
        private byte value;

        /// <summary>
        /// The initial value.
        /// </summary>
        private byte initialValue;

        //// Public members

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isReadOnly">TRUE if is read only.</param>
        public OWP(byte value, bool isReadOnly)
        {
            // Value and InitialValue start equal and Modified starts false, so a fresh element
            // reads as unchanged and Reset returns it to this same byte.
            this.Value = value;
            this.InitialValue = value;
            this.ReadOnly = isReadOnly;
            this.Modified = false;
        }

        //// Public properties

        /// <summary>
        /// Gets or sets a value indicating whether the read only.
        /// </summary>
        /// <value>
        /// TRUE if read only, FALSE if not.
        /// </value>
        public bool ReadOnly
        {
            get { return this.readOnly; }
            set { this.readOnly = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the modified.
        /// </summary>
        /// <value>
        /// TRUE if modified, FALSE if not.
        /// </value>
        public bool Modified
        {
            get { return this.modified; }
            set { this.modified = value; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value to set.
        /// </value>
        public byte Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Gets or sets the initial value.
        /// </summary>
        /// <value>
        /// The initial value.
        /// </value>
        public byte InitialValue
        {
            get { return this.initialValue; }
            internal set { this.initialValue = value; }
        }

        //// Public methods

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Reset restores the value the element was built with, or the last one given to
            // InitialValue, and clears Modified.
            this.Value = this.InitialValue;
            this.Modified = false;
        }
    }

    /// <summary>
    ///     Creates line engines.
    /// </summary>
    internal sealed class XWP
    {
        /// <summary>
        /// Holds no state; engines come only from the static factory.
        /// </summary>
        public XWP()
        {
        }

        public static Torverex.Devices.Contracts.Internal.Dali.Engine.IDaliLineEngine CreateEngine(
            Torverex.Dali.DaliManager manager,
            System.Guid deviceId)
        {
            // Every engine built here gets the manager and device id with the third argument fixed
            // to false.
            return new VWP(manager, deviceId, false);
        }
    }

    /// <summary>
    /// Output power value expressed as a percentage of the arc power level.
    /// </summary>
    internal sealed class FWP : CG
    {
        /// <summary>
        ///     TRUE if the maximum value is 255 or more.
        /// </summary>
        private readonly bool isFullRange;

        /// <summary>
        ///     Mirror field for percentual value which is connected to set_Value
        /// </summary>
        private double percent;

        /// <summary>
        ///     Precision level - workaround to slow down constant updates.
        ///     If set to zero, rounding error for dim curve conversions
        ///     could repropagate value to lower if less than 0.0001, this
        ///     is why we need such a minimum value, in this way we don't
        ///     "loose" previous values.
        /// </summary>
        public double Precision = 0.00001;

        /// <summary>
        ///     Ctor.
        /// </summary>
        public FWP(
            EH owner,
            string name,
            DH.YH kind,
            TBP.EBP readAccess,
            TBP.EBP writeAccess,
            byte defaultValue,
            byte minValue,
            byte maxValue,
            DH.TH valueType,
            uint address,
            bool isReadOnly,
            System.Collections.Generic.Dictionary<string, object> properties = null,
            double precision = 0.00001)
            : base(owner, name, kind, readAccess, writeAccess, defaultValue, minValue, maxValue, valueType, address, isReadOnly, properties)
        {
            // Precision must be set before Value is assigned below, because the setter compares
            // against it.
            this.Precision = precision;

            // Full range is chosen from the upper bound alone, so 255 or more selects the
            // full-range conversion.
            this.isFullRange = maxValue >= 255;

            // The starting percent comes from the stored arc byte. Since percent starts at 0, a
            // converted value closer to 0 than Precision is dropped by the setter, and base.L is
            // then left as it is.
            this.Value = Torverex.Dali.DaliGeneric.ConvertArcByteToPercent(this.GetDimmingCurveType(), base.L, this.isFullRange);
        }

        public FWP(string name, byte value, DH.TH valueType, uint address, bool isReadOnly,
                   System.Collections.Generic.Dictionary<string, object> properties = null, double precision = 0.00001) : base(name, value, valueType, address, isReadOnly, properties)
        {
            this.Precision = precision;
            // Here the bound is read from the base after construction rather than taken from a
            // parameter.
            this.isFullRange = this.MaxValue >= 255;

            this.Value = Torverex.Dali.DaliGeneric.ConvertArcByteToPercent(this.GetDimmingCurveType(), base.L, this.isFullRange);
        }

        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        /// <value>
        ///     The value.
        /// </value>
        public new double Value
        {
            get { return this.percent; }
            set
            {
                // Changes smaller than Precision are ignored. This keeps a
                // percent-to-arc-to-percent round trip from creeping the value, and repeated
                // near-equal sets do not rewrite base.L.
                if (System.Math.Abs(this.percent - value) < this.Precision)
                {
                    return;
                }

                this.percent = value;

                var arcValue = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(
                    this.GetDimmingCurveType(),
                    this.percent,
                    this.isFullRange);

                // The arc byte goes through DH.L with the bounds and exceptional values before it
                // is stored, so base.L need not match the raw conversion.
                base.L = DH.L(arcValue, this.MinValue, this.MaxValue, this.ExceptionalValues);
            }
        }

        /// <summary>
        ///     Gets the type of the dimming curve.
        /// </summary>
        /// <returns></returns>
        public Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType GetDimmingCurveType()
        {
            // The curve belongs to the control gear two levels up. A detached value, or a parent
            // chain that is not HAP, falls back to Logarithmic.
            var controlGear = this.Parent?.Parent as HAP;

            if (controlGear == null)
            {
                return Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType.Logarithmic;
            }

            return controlGear.kc;
        }

        /// <summary>
        ///     Sets the value.
        /// </summary>
        public void ApplyOutputPowerPercent()
        {
            // The stored percent is converted again under the curve read now, with no Precision
            // check. This writes base.L even when the percent has not changed, for example after
            // the gear's curve changes.
            var arcValue = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(
                this.GetDimmingCurveType(),
                this.percent,
                this.isFullRange);

            base.L = DH.L(arcValue, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }
    }

    /// <summary>
    /// Pairs a data object with its group.
    /// </summary>
    internal sealed class MWP
    {
        /// <summary>
        /// The data.
        /// </summary>
        internal readonly object _data;

        /// <summary>
        /// The group.
        /// </summary>
        internal DH.LH _group;

        /// <summary>
        /// Initializes a new instance of the <see cref="MWP" /> class.
        /// </summary>
        /// <param name="group">
        /// The group.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        internal MWP(DH.LH group, object data)
        {
            // The group can be reassigned later, but the data reference is fixed at construction.
            this._group = group;
            this._data = data;
        }
    }
}
