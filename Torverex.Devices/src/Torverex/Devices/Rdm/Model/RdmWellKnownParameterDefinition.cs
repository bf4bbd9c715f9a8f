using System;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model
{
    /// <summary>
    /// Defines the required parameters of a well known RDM command and their properties.
    /// </summary>
    public class RdmWellKnownParameterDefinition
    {
        /// <summary>
        /// All fields are readonly, so a definition is fixed once it is built.
        /// </summary>
        private readonly RdmAccessibilityClass _commandClass;
        private readonly bool _isRequired;
        private readonly bool _isCacheable;
        private readonly RdmDataType _dataType;
        /// <summary>
        /// Min and Max are kept as IComparable so they can be compared against values of the
        /// parameter's data type.
        /// </summary>
        private readonly IComparable _min;
        private readonly IComparable _max;
        private readonly object _initialValue;
        /// <summary>
        /// If the caller passes no priority, the default is RdmParameterPriority.Always; caching is
        /// off by default.
        /// </summary>
        private readonly RdmParameterPriority _defaultSchedulerPriority;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmWellKnownParameterDefinition"/> class.
        /// </summary>
        public RdmWellKnownParameterDefinition(RdmDataType dataType, bool isRequired, IComparable min, IComparable max, object initialValue, RdmAccessibilityClass commandClass, RdmParameterPriority priority = RdmParameterPriority.Always, bool isCacheable = false)
        {
            _dataType = dataType;
            _isRequired = isRequired;
            _min = min;
            _max = max;
            _initialValue = initialValue;
            _commandClass = commandClass;
            _defaultSchedulerPriority = priority;
            _isCacheable = isCacheable;
        }

        /// <summary>
        /// Return the command class of the command, which will determine, for which command class size condition and accessibility condition (GND / O / ...) are evaluated.
        /// </summary>
        public RdmAccessibilityClass CommandClass { get { return _commandClass; } }

        /// <summary>
        /// Specifies, whether a parameter must be supported, by all devices being part of a given category, or not.
        /// </summary>
        public bool IsRequired { get { return _isRequired; } }

        /// <summary>
        /// Specifies if the parameter, which this definition is part of, is to be cached or not.
        /// </summary>
        public bool IsCacheable { get { return _isCacheable; } }

        /// <summary>
        /// Holds the data type of the parameter which should normally be according to the data type specification found in section 3.2 of the RDM specification document (E1.20-2004).
        /// </summary>
        public RdmDataType DataType { get { return _dataType; } }

        /// <summary>
        /// Minimum value a parameter of this parameter type may have.
        /// </summary>
        public IComparable Min { get { return _min; } }

        /// <summary>
        /// Maximum value a parameter of the parameter type may have. It is assumed, that the parameter type defines a single one dimensional value, scalar numerical value or a concatenation of those in the order they were encountered.
        /// </summary>
        public IComparable Max { get { return _max; } }

        /// <summary>
        /// Initial value a parameter of this parameter type has.
        /// </summary>
        public object InitialValue { get { return _initialValue; } }

        /// <summary>
        /// Value defining the priority of this parameter within a priority queue.
        /// </summary>
        public RdmParameterPriority DefaultSchedulerPriority { get { return _defaultSchedulerPriority; } }
    }
}
