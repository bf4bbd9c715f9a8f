using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Model.Descriptors
{
    /// <summary>
    /// Describes a port of a block type: identifier, name, direction, class and attributes. The
    /// design-time and runtime ports of every block are created from it.
    /// </summary>
    public abstract class PortDescriptor : IPortDescriptor
    {
        #region Private fields

        // The attributes in the order they were added; one per attribute id.
        private readonly List<IPortAttribute> _attributes = new List<IPortAttribute>();

        #endregion Private fields

        /// <summary>
        /// Minimum connection count of a port that must be connected once.
        /// </summary>
        public const int DEFAULT_MIN_CONNECTIONS_1 = 1;

        /// <summary>
        /// Maximum connection count of a port that takes one connection at most.
        /// </summary>
        public const int DEFAULT_MAX_CONNECTIONS_1 = 1;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PortDescriptor"/> class.
        /// </summary>
        /// <param name="id">The identifier of the port, unique within its block type.</param>
        /// <param name="name">The display name of the port.</param>
        /// <param name="direction">The direction of the port.</param>
        /// <param name="portClass">The class of the port (data or event).</param>
        /// <param name="category">The category the port is shown in, or <c>null</c>.</param>

        protected PortDescriptor(string id, string name, PortDirection direction, PortClass portClass, string category)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            Identifier = id;
            DisplayName = name;
            Direction = direction;
            PortClass = portClass;
            Category = category;
        }

        #endregion Constructors

        #region Public properties

        public string Identifier { get; }

        public string DisplayName { get; }

        public PortDirection Direction { get; }

        public PortClass PortClass { get; }

        public string Category { get; }

        /// <summary>
        /// Gets a copy of the attributes of this port for one port, each at the index of its
        /// attribute id (the slots of other ids are null), as the ports look them up.
        /// </summary>
        public IPortAttribute[] Attributes
        {
            get
            {
                lock (_attributes)
                {
                    var result = new IPortAttribute[_attributes.Count == 0 ? 0 : _attributes.Max(a => a.ID) + 1];
                    foreach (var attribute in _attributes)
                    {
                        result[attribute.ID] = attribute.Clone();
                    }
                    return result;
                }
            }
        }

        #endregion Public properties

        #region Public methods

        public abstract IDesignTimePort CreateDesignTimePort(IDesignTimeBlock owner);

        /// <summary>
        /// Creates the runtime port of this descriptor on the given block.
        /// </summary>
        /// <param name="owner">The owning runtime block.</param>
        /// <param name="attributes">The attributes of the new port.</param>
        /// <returns>The new runtime port.</returns>
        public abstract RuntimePort CreateRuntimePort(RuntimeBlock owner, IEnumerable<IPortAttribute> attributes);

        public bool HasAttribute(int id)
        {
            return GetAttribute(id) != null;
        }

        public IPortAttribute GetAttribute(int id)
        {
            lock (_attributes)
            {
                return _attributes.FirstOrDefault(a => a.ID == id);
            }
        }

        /// <summary>
        /// Adds attributes; an attribute with an id already present replaces the old one.
        /// </summary>
        public IPortDescriptor AddAttributes(params IPortAttribute[] attributes)
        {
            if (attributes == null)
            {
                return this;
            }
            lock (_attributes)
            {
                foreach (var attribute in attributes)
                {
                    if (attribute == null)
                    {
                        continue;
                    }
                    _attributes.RemoveAll(a => a.ID == attribute.ID);
                    _attributes.Add(attribute);
                }
            }
            return this;
        }

        public override string ToString()
        {
            return Identifier;
        }

        #endregion Public methods
    }

    /// <summary>
    /// Describes a data port, its allowed modes, its data types and how many connections it takes.
    /// </summary>
    public class DataPortDescriptor : PortDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataPortDescriptor"/> class.
        /// </summary>
        /// <param name="id">The identifier of the port.</param>
        /// <param name="name">The display name of the port.</param>
        /// <param name="direction">The direction of the port.</param>
        /// <param name="modes">The modes (active/passive) the port allows.</param>
        /// <param name="dataTypes">The data types of the port; the first one is the default type.</param>
        /// <param name="category">The category of the port, or <c>null</c>.</param>
        /// <param name="minCount">The least number of connections.</param>
        /// <param name="maxCount">The largest number of connections, -1 for no limit.</param>
        public DataPortDescriptor(string id, string name, PortDirection direction, AllowedPortModes modes, IBlockDataType[] dataTypes, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, PortClass.DataPort, category)
        {
            if (dataTypes == null || dataTypes.Length == 0)
            {
                throw new ArgumentException("A data port needs at least one data type.", nameof(dataTypes));
            }
            PortModes = modes;
            DataTypes = dataTypes;
            MinCount = minCount;
            MaxCount = maxCount;
        }

        /// <summary>
        /// Gets the modes the port allows.
        /// </summary>
        public AllowedPortModes PortModes { get; }

        /// <summary>
        /// Gets the default data type of the port.
        /// </summary>
        public IBlockDataType DataType => DataTypes[0];

        /// <summary>
        /// Gets the data types the port takes.
        /// </summary>
        public IBlockDataType[] DataTypes { get; }

        public int MinCount { get; }

        public int MaxCount { get; }

        public override IDesignTimePort CreateDesignTimePort(IDesignTimeBlock owner)
        {
            return DataType.CreateDesignTimeInstance(owner, this);
        }

        public override RuntimePort CreateRuntimePort(RuntimeBlock owner, IEnumerable<IPortAttribute> attributes)
        {
            return ((IBlockDataTypeInternal)DataType).CreateRuntimeInstance(owner, this, attributes?.ToArray());
        }
    }

    /// <summary>
    /// A data port of one data type.
    /// </summary>
    /// <typeparam name="TDesignTimeValueType">The design-time value type.</typeparam>
    /// <typeparam name="TRuntimeValueType">The runtime value type.</typeparam>
    public class DataPortDescriptor<TDesignTimeValueType, TRuntimeValueType> : DataPortDescriptor
    {
        public DataPortDescriptor(string id, string name, PortDirection direction, AllowedPortModes modes, IBlockDataType<TDesignTimeValueType, TRuntimeValueType> dataType, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, modes, new IBlockDataType[] { dataType }, category, minCount, maxCount)
        {
        }
    }

    public class BoolPortDescriptor : DataPortDescriptor<bool, bool>
    {
        public BoolPortDescriptor(string id, string name, PortDirection direction = PortDirection.In, AllowedPortModes modes = AllowedPortModes.Both, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, modes, BoolDataType.Instance, category, minCount, maxCount)
        {
        }
    }

    public class Int64PortDescriptor : DataPortDescriptor<long, long>
    {
        public Int64PortDescriptor(string id, string name, PortDirection direction = PortDirection.In, AllowedPortModes modes = AllowedPortModes.Both, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, modes, Int64DataType.Instance, category, minCount, maxCount)
        {
        }
    }

    public class DoublePortDescriptor : DataPortDescriptor<double, double>
    {
        public DoublePortDescriptor(string id, string name, PortDirection direction = PortDirection.In, AllowedPortModes modes = AllowedPortModes.Both, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, modes, DoubleDataType.Instance, category, minCount, maxCount)
        {
        }
    }

    public class StringPortDescriptor : DataPortDescriptor<string, string>
    {
        public StringPortDescriptor(string id, string name, PortDirection direction = PortDirection.In, AllowedPortModes modes = AllowedPortModes.Both, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, modes, StringDataType.Instance, category, minCount, maxCount)
        {
        }
    }

    public class ObjectPortDescriptor : DataPortDescriptor<object, object>
    {
        public ObjectPortDescriptor(string id, string name, PortDirection direction = PortDirection.In, AllowedPortModes modes = AllowedPortModes.Both, string category = null, int minCount = 0, int maxCount = -1)
            : base(id, name, direction, modes, ObjectDataType.Instance, category, minCount, maxCount)
        {
        }
    }

    /// <summary>
    /// A data port whose data type can be switched among the supported ones at design time.
    /// </summary>
    public class DynamicPortDescriptor : DataPortDescriptor
    {
        public DynamicPortDescriptor(string id, string name, PortDirection direction, AllowedPortModes modes, string category = null, params IBlockDataType[] supportedDataTypes)
            : base(id, name, direction, modes, supportedDataTypes, category)
        {
        }

        public DynamicPortDescriptor(string id, string name, PortDirection direction, AllowedPortModes modes, string category, int minCount, int maxCount, params IBlockDataType[] supportedDataTypes)
            : base(id, name, direction, modes, supportedDataTypes, category, minCount, maxCount)
        {
        }

        public override IDesignTimePort CreateDesignTimePort(IDesignTimeBlock owner)
        {
            return new DynamicDesignTimeDataPort(this, owner);
        }
    }

    /// <summary>
    /// An event input: the block runs when an event arrives.
    /// </summary>
    public class EventInPortDescriptor : PortDescriptor
    {
        public EventInPortDescriptor(string id, string name, string category = null)
            : base(id, name, PortDirection.In, PortClass.EventPort, category)
        {
        }

        public override IDesignTimePort CreateDesignTimePort(IDesignTimeBlock owner)
        {
            return new DesignTimeEventInPort(this, owner);
        }

        public override RuntimePort CreateRuntimePort(RuntimeBlock owner, IEnumerable<IPortAttribute> attributes)
        {
            return new RuntimeEventInPort(owner, this, attributes?.ToArray());
        }
    }

    /// <summary>
    /// An event output: the block fires events through it to the connected event inputs.
    /// </summary>
    public class EventOutPortDescriptor : PortDescriptor
    {
        public EventOutPortDescriptor(string id, string name, string category = null)
            : base(id, name, PortDirection.Out, PortClass.EventPort, category)
        {
        }

        public override IDesignTimePort CreateDesignTimePort(IDesignTimeBlock owner)
        {
            return new DesignTimeEventOutPort(this, owner);
        }

        public override RuntimePort CreateRuntimePort(RuntimeBlock owner, IEnumerable<IPortAttribute> attributes)
        {
            return new RuntimeEventOutPort(owner, this, attributes?.ToArray());
        }
    }
}
