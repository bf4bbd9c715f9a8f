/*
 * Keeps an int in a GenericProperty, bounded by MinValue and MaxValue plus an optional
 * ExceptionalValues list. The setters and write methods pass each new number through Format with
 * the current range before storing it. LonelyValue maps to the base's LonelyPropertyVal and Value
 * maps to base.Value, and both are read back via Convert.ToInt32.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class IntegerProperty : GenericProperty
    {
        #region Constructors
        /// <summary>
        /// The safe value is formatted with the given bounds before the base constructor runs,
        /// while MinValue and MaxValue are only assigned after it.
        /// </summary>
        public IntegerProperty(OW objs, string stringID, NW notificationType, VN.JN readable, VN.JN writable, int safeValue, int minValueBetween, int maxValueBetween, SW valueChangeType, uint notificationPriority, bool persistent, Dictionary<string, object> devVariables = null)
            : base(objs, stringID, notificationType, readable, writable, Format(safeValue, minValueBetween, maxValueBetween, null), valueChangeType, notificationPriority, persistent, devVariables)
        {
            MinValue = minValueBetween;
            MaxValue = maxValueBetween;
        }

        /// <summary>
        /// Spans the whole int range: the raw safeValue goes to the base, and LonelyValue is
        /// reformatted once the range is set.
        /// </summary>
        public IntegerProperty(string id, int safeValue, SW valType, uint priority, bool persist, Dictionary<string, object> devVar = null)
            : base(null, id, NW.H, VN.JN.H, VN.JN.H, safeValue, valType, priority, persist, devVar)
        {
            MinValue = Int32.MinValue;
            MaxValue = Int32.MaxValue;
            LonelyValue = Format(safeValue, MinValue, MaxValue, null);
        }
        #endregion

        #region Public properties
        public int MinValue { get; private set; }
        public int MaxValue { get; private set; }
        public List<int> ExceptionalValues { get; set; }

        public int LonelyValue
        {
            get { return Convert.ToInt32(LonelyPropertyVal); }
            set { LonelyPropertyVal = Format(value, MinValue, MaxValue, ExceptionalValues); }
        }

        public int Value
        {
            get { return Convert.ToInt32(base.Value); }
            set { base.Value = Format(value, MinValue, MaxValue, ExceptionalValues); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Bounds may come in either order, so (10, 3) gives MinValue 3 and MaxValue 10. Only
        /// LonelyValue is then reformatted to the new range; Value stays as stored.
        /// </summary>
        public void SetMinMaxValues(int value1, int value2)
        {
            MinValue = (value1 < value2) ? value1 : value2;
            MaxValue = (value1 < value2) ? value2 : value1;

            LonelyValue = Format(LonelyValue, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// Needs the exact same runtime type and compares only LonelyValue.
        /// </summary>
        public override bool Matches(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            IntegerProperty other = (IntegerProperty)obj;

            return (LonelyValue == other.LonelyValue);
        }

        public void SetLonelyValueAndChgOwnersOrNot(int value, NW notificationType, bool forceCommandExecution = false)
        {
            // The object cast rules out this int overload, so the call reaches the object-taking
            // overload rather than recursing.
            SetLonelyValueAndChgOwnersOrNot((object)Format(value, MinValue, MaxValue, ExceptionalValues), notificationType, forceCommandExecution);
        }

        public void SetLonelyValueAndChgOwnersOrNot(int value, bool forceCommandExecution = false)
        {
            NW noTyp = this.NotificationType;
            SetLonelyValueAndChgOwnersOrNot(value, noTyp, forceCommandExecution);
        }

        /// <summary>
        /// Fewer than four bytes changes nothing; otherwise only the first four are read in host
        /// byte order, so little-endian {0x10, 0, 0, 0} gives 16.
        /// </summary>
        public override void WriteFromBytes(List<byte> bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            if (bytes.Count < 4)
                return;

            byte[] array = bytes.ToArray();

            LonelyValue = BitConverter.ToInt32(array, 0);
        }

        public override void WriteFromProperty(GenericProperty propInt)
        {
            if (propInt == null)
                throw new ArgumentNullException("propInt");

            // Non-integer sources are ignored, and the copied value is formatted to this
            // instance's range, not the source's.
            IntegerProperty integerProp = propInt as IntegerProperty;

            if (integerProp != null)
                LonelyValue = integerProp.LonelyValue;
        }
        #endregion
    }
}
