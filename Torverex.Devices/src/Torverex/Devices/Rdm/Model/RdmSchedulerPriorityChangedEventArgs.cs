using System;

using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Model
{
    public class RdmSchedulerPriorityChangedEventArgs : EventArgs
    {
        #region members

        /// <summary>
        /// The <see cref="RdmElement"/> object whose priority value has changed.
        /// </summary>
        private readonly RdmElement _element;

        /// <summary>
        /// The priority value before the value of the object was changed. 
        /// </summary>
        private readonly RdmParameterPriority _oldValue;

        /// <summary>
        /// The current priority value of the object. 
        /// </summary>
        private readonly RdmParameterPriority _newValue;

        #endregion

        /// <summary>
        /// Carries the polling priority before and after a change for one parameter.
        /// </summary>
        public RdmSchedulerPriorityChangedEventArgs(RdmParameterPriority oldValue, RdmParameterPriority newValue, RdmElement rdmElement)
        {
            _oldValue = oldValue;
            _newValue = newValue;
            _element = rdmElement;
        }

        #region Properties public

        public RdmElement Element
        {
            get { return _element; }
        }

        public RdmParameterPriority OldValue
        {
            get { return _oldValue; }
        }

        public RdmParameterPriority NewValue
        {
            get { return _newValue; }
        }

        #endregion
    }
}
