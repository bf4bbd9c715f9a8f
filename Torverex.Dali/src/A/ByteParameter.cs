/*
 * Wraps one byte value in the LH parameter base, with an adjustable minimum, maximum and an
 * optional list of exceptional values. Every write path (ByteValue, ByteActualValue, SetValue,
 * SetRange) passes the byte through L<byte> with the current range and ExceptionalValues before it
 * reaches base.P, base.L or the base L method. T reads the value from a message byte list, H
 * copies it from another ByteParameter, and U compares two instances by ByteValue.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace A
{
    internal class ByteParameter : LH
    {
        private byte _MinValue;
        private byte _MaxValue;

        /// <summary>
        /// The default passes through L&lt;byte&gt; with the given range, and null in place of the
        /// exceptional values, before the base constructor runs.
        /// </summary>
        public ByteParameter(TH owner, string name, QH source, UX.EX firstFlags, UX.EX secondFlags, byte def, byte minValue, byte maxValue, XH format, uint id, bool isRemanent, byte groupId = 0xff, Dictionary<string, object> properties = null)
            : base(owner, name, source, firstFlags, secondFlags, L<byte>(def, minValue, maxValue, null), format, id, isRemanent, groupId, properties)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// Uses the full 0..255 range, QH.K as source and no flags. The default goes to the base
        /// unchanged and is rewritten through L&lt;byte&gt; only after the range is set.
        /// </summary>
        public ByteParameter(string name, byte def, XH format, uint id, bool isRemanent, byte groupId = 0xff, Dictionary<string, object> properties = null)
            : base(null, name, QH.K, UX.EX.None, UX.EX.None, def, format, id, isRemanent, groupId, properties)
        {
            MinValue = 0; //Byte min value is 0 
            MaxValue = 255; //Byte max value is 255 
            ByteValue = L<byte>(def, MinValue, MaxValue, ExceptionalValues);
        }

        public byte MinValue
        {
            get { return _MinValue; }
            private set { _MinValue = value; }
        }
        public byte MaxValue
        {
            get { return _MaxValue; }
            private set { _MaxValue = value; }
        }

        public byte ByteValue
        {
            get
            {
                return Convert.ToByte(base.P);
            }
            set
            {
                base.P = L<byte>(value, MinValue, MaxValue, ExceptionalValues);
            }
        }

        public byte ByteActualValue
        {
            get { return Convert.ToByte(base.L); }
            set { base.L = L<byte>(value, MinValue, MaxValue, ExceptionalValues); }
        }

        private List<byte> _ExceptionalValues;
        public List<byte> ExceptionalValues
        {
            get { return _ExceptionalValues; }
            set { _ExceptionalValues = value; }
        }

        public void SetRange(byte minValue, byte maxValue)
        {
            // Orders the bounds so either argument order works: SetRange(200, 10) gives MinValue
            // 10 and MaxValue 200, and equal arguments leave a single allowed value.
            MinValue = minValue < maxValue ? minValue : maxValue;
            MaxValue = minValue < maxValue ? maxValue : minValue;
            // The current value is passed through L<byte> again against the new range.
            ByteValue = L<byte>(ByteValue, MinValue, MaxValue, ExceptionalValues);
        }

        public override bool U(object toReplace)
        {
            // Returns false for null or for any other runtime type, subclasses included. Otherwise
            // only ByteValue is compared.
            if ((toReplace == null) || (GetType() != toReplace.GetType()))
                return false;

            ByteParameter second = (ByteParameter)toReplace;
            return ByteValue == second.ByteValue;
        }

        public void SetValue(byte value, QH source, bool triggerSet = false, Guid valueId = default(Guid))
        {
            L(L<byte>(value, MinValue, MaxValue, ExceptionalValues), source, triggerSet, valueId);
        }

        public void SetValue(byte value, bool triggerset = false)
        {
            // Takes the source from base.L and forwards it to the full overload with an empty
            // Guid.
            QH aux = base.L;
            SetValue(value, aux, triggerset);
        }

        public override void T(List<byte> messageItems)
        {
            if (messageItems == null)
            {
                throw new ArgumentNullException(QBY.K(0x1E63));
            }
            // An empty list leaves the value unchanged. Only the first byte is read, and any
            // further bytes are ignored.
            if (messageItems.Count < 1)
            {
                return;
            }
            ByteValue = messageItems[0];
        }

        /// <summary>
        /// GetParamValue.
        /// </summary>
        /// <param name="from">Source Param.</param>
        /// <exception cref="ArgumentNullException">The source of the parameter is null.</exception>
        public override void H(LH from)
        {
            if (from == null)
            {
                throw new ArgumentNullException(QBY.K(0x1E7C));
            }
            // A non-null source of another LH type is ignored without error.
            ByteParameter source = from as ByteParameter;
            if (source != null)
            {
                ByteValue = source.ByteValue;
            }
        }
    }
}
