/*
 * Event data for a typed attribute change. It adds the old and new values of an
 * RdmAttribute<TValueType> to the untyped attribute-change data and marks that data as having a
 * value.
 */
using System;

using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Model
{
    public class RdmModelAttributeChangedEventArgs<TValueType> : RdmModelAttributeChangedEventArgs
    {
        #region members

        private readonly TValueType _newValue;
        private readonly TValueType _oldValue;

        #endregion

        #region Class public

        #region Class internal

        /// <summary>
        /// Passes hasValue true to the base, so HasValue is true for every instance of this generic
        /// type.
        /// </summary>
        internal RdmModelAttributeChangedEventArgs(RdmAttribute<TValueType> modelElement, RdmModelEventType eventType, TValueType newValue, TValueType oldValue, bool internalChange)
            : base(modelElement, eventType, internalChange, true)
        {
            _newValue = newValue;
            _oldValue = oldValue;
        }

        #endregion

        #region Properties public

        public TValueType NewValue
        {
            get { return _newValue; }
        }

        public TValueType OldValue
        {
            get { return _oldValue; }
        }

        #endregion

        #region Methods public

        /// <summary>
        /// Returns the type argument, e.g. typeof(int) for
        /// RdmModelAttributeChangedEventArgs&lt;int&gt;, so a handler can learn it without
        /// reflecting on the instance.
        /// </summary>
        public Type GetValueType()
        {
            return typeof(TValueType);
        }

        #endregion

        #endregion
    }
}
