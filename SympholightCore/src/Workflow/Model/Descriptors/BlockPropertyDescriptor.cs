using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.DataTypes;
using Torverex.Base.Data;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Model.Descriptors
{
    /// <summary>
    /// Describes a property of a block type: identifier, name, access, data type and attributes.
    /// The design-time and runtime properties of every block are created from it.
    /// </summary>
    public abstract class BlockPropertyDescriptor
    {
        #region Private fields

        // One attribute per attribute id, in the order they were added.
        private readonly List<BlockPropertyAttribute> _attributes = new List<BlockPropertyAttribute>();

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockPropertyDescriptor"/> class.
        /// </summary>
        /// <param name="id">The identifier of the property, unique within its block type.</param>
        /// <param name="name">The display name.</param>
        /// <param name="type">The data type of the property.</param>
        /// <param name="access">Who may read and write the property.</param>
        /// <param name="description">The description shown as tool tip, or <c>null</c>.</param>
        /// <param name="category">The category the property is shown in, or <c>null</c>.</param>
        /// <param name="dataTypes">Further data types the property may be switched to, or <c>null</c>.</param>
        protected BlockPropertyDescriptor(string id, string name, IBlockDataType type, WorkflowPropertyAccess access, string description, string category, IBlockDataType[] dataTypes)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            Identifier = id;
            DisplayName = name;
            Type = type;
            Access = access;
            Description = description;
            Category = category;
            DataTypes = dataTypes ?? new IBlockDataType[0];
        }

        #endregion Constructors

        #region Public properties

        public string Identifier { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Gets the data type of the property.
        /// </summary>
        public IBlockDataType Type { get; }

        public WorkflowPropertyAccess Access { get; }

        public string Description { get; }

        public string Category { get; }

        /// <summary>
        /// Gets the further data types the property may be switched to (empty if none).
        /// </summary>
        public IBlockDataType[] DataTypes { get; }

        /// <summary>
        /// Gets whether the property exists at runtime (any access beyond design time only).
        /// </summary>
        public bool IsRuntimeProperty => (Access & ~WorkflowPropertyAccess.DesignTimeOnly) != 0;

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Gets the initial value, boxed.
        /// </summary>
        public abstract object GetInitialValue();

        public IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner)
        {
            return Type.CreateDesignTimeInstance(owner, this);
        }

        public RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner)
        {
            return ((IBlockDataTypeInternal)Type).CreateRuntimeInstance(owner, this);
        }

        public BlockPropertyAttribute GetAttribute(int id)
        {
            lock (_attributes)
            {
                return _attributes.FirstOrDefault(a => a.ID == id);
            }
        }

        public bool HasAttribute(int id)
        {
            return GetAttribute(id) != null;
        }

        public BlockPropertyAttribute[] GetAttributes()
        {
            lock (_attributes)
            {
                return _attributes.ToArray();
            }
        }

        /// <summary>
        /// Replaces all attributes with the given ones.
        /// </summary>
        public void SetAttributes(IEnumerable<BlockPropertyAttribute> attributes)
        {
            lock (_attributes)
            {
                _attributes.Clear();
            }
            AddAttributes(attributes?.ToArray());
        }

        /// <summary>
        /// Adds attributes; an attribute with an id already present replaces the old one.
        /// </summary>
        /// <returns>This descriptor, so calls can be chained.</returns>
        public BlockPropertyDescriptor AddAttributes(params BlockPropertyAttribute[] attributes)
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
    /// A property descriptor with typed initial value.
    /// </summary>
    public class BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> : BlockPropertyDescriptor, IDesignTimeBlockPropertyDescriptor<TDesignTimeValueType>
    {
        public BlockPropertyDescriptor(string id, string name, IBlockDataType<TDesignTimeValueType, TRuntimeValueType> type, TDesignTimeValueType defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, type, access, description, category, dataTypes)
        {
            InitialValue = defaultValue;
        }

        public TDesignTimeValueType InitialValue { get; }

        public override object GetInitialValue()
        {
            return InitialValue;
        }
    }

    public class BoolBlockPropertyDescriptor : BlockPropertyDescriptor<bool, bool>
    {
        public BoolBlockPropertyDescriptor(string id, string name, bool defaultValue, WorkflowPropertyAccess access = WorkflowPropertyAccess.DesignTimeRuntimeReadable, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, BoolDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class Int64BlockPropertyDescriptor : BlockPropertyDescriptor<long, long>
    {
        public Int64BlockPropertyDescriptor(string id, string name, long defaultValue, WorkflowPropertyAccess access = WorkflowPropertyAccess.DesignTimeRuntimeReadable, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, Int64DataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class DoubleBlockPropertyDescriptor : BlockPropertyDescriptor<double, double>
    {
        public DoubleBlockPropertyDescriptor(string id, string name, double defaultValue, WorkflowPropertyAccess access = WorkflowPropertyAccess.DesignTimeRuntimeReadable, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, DoubleDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class StringBlockPropertyDescriptor : BlockPropertyDescriptor<string, string>
    {
        public StringBlockPropertyDescriptor(string id, string name, string defaultValue, WorkflowPropertyAccess access = WorkflowPropertyAccess.DesignTimeRuntimeReadable, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, StringDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class SecureStringBlockPropertyDescriptor : BlockPropertyDescriptor<SecureString, SecureString>
    {
        public SecureStringBlockPropertyDescriptor(string id, string name, SecureString defaultValue, WorkflowPropertyAccess access, string description = null, string category = null)
            : base(id, name, SecureStringDataType.Instance, defaultValue, access, description, category)
        {
        }
    }

    public class DateTimeBlockPropertyDescriptor : BlockPropertyDescriptor<DateTime, DateTime>
    {
        public DateTimeBlockPropertyDescriptor(string id, string name, DateTime defaultValue, WorkflowPropertyAccess access = WorkflowPropertyAccess.DesignTimeRuntimeReadable, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, DateTimeDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class EnumBlockPropertyDescriptor<TEnumType> : BlockPropertyDescriptor<TEnumType, TEnumType>
        where TEnumType : struct, IConvertible
    {
        public EnumBlockPropertyDescriptor(string id, string name, TEnumType defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, EnumDataType<TEnumType>.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class GuidDescriptionPairBlockPropertyDescriptor : BlockPropertyDescriptor<GuidDescriptionPair, GuidDescriptionPair>
    {
        public GuidDescriptionPairBlockPropertyDescriptor(string id, string name, GuidDescriptionPair defaultValue, WorkflowPropertyAccess access, string description = null, string category = null)
            : base(id, name, GuidDescriptionPairDataType.Instance, defaultValue, access, description, category)
        {
        }
    }

    public class SerializableBlockPropertyDescriptor<TSerializableType> : BlockPropertyDescriptor<TSerializableType, TSerializableType>
        where TSerializableType : ISerializableData
    {
        public SerializableBlockPropertyDescriptor(string id, string name, TSerializableType defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, SerializableDataType<TSerializableType>.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }
}

namespace SympholightCore.Workflow.Model.Descriptors
{
    using Torverex.Content.Model;

    /// <summary>
    /// A property holding a content object; its data type carries the content class the object
    /// must be of (or none).
    /// </summary>
    internal class ContentObjectBlockPropertyDescriptor : BlockPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject>
    {
        public ContentObjectBlockPropertyDescriptor(string id, string name, ContentObjectBlockDataType type, WorkflowPropertyAccess access, string description = null, string category = null)
            : base(id, name, type, null, access, description, category)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the content object data type of the property.
        /// </summary>
        public new ContentObjectBlockDataType Type { get; }
    }
}

namespace SympholightCore.Workflow.Model.Descriptors
{
    using Torverex.Content.MediaLibrary;
    using Torverex.Scripting.Compatibility;

    public class DayTimeBlockPropertyDescriptor : BlockPropertyDescriptor<DateTime, DateTime>
    {
        public DayTimeBlockPropertyDescriptor(string id, string name, DateTime defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, DayTimeDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class ProPhotoColorBlockPropertyDescriptor : BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor>
    {
        public ProPhotoColorBlockPropertyDescriptor(string identifier, string displayName, ProPhotoColor initialValue, WorkflowPropertyAccess allowedAccess, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(identifier, displayName, ProPhotoColorDataType.Instance, initialValue, allowedAccess, description, category, dataTypes)
        {
        }
    }

    public class TimeValuePairArrayBlockPropertyDescriptor : BlockPropertyDescriptor<TimeValuePair[], TimeValuePair[]>
    {
        public TimeValuePairArrayBlockPropertyDescriptor(string identifier, string displayName, TimeValuePair[] initialValue, WorkflowPropertyAccess allowedAccess, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(identifier, displayName, TimeValuePairArrayDataType.Instance, initialValue, allowedAccess, description, category, dataTypes)
        {
        }
    }

    public class IntArrayBlockPropertyDescriptor : BlockPropertyDescriptor<int[], int[]>
    {
        public IntArrayBlockPropertyDescriptor(string id, string name, int[] defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, IntArrayDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class BitArrayBlockPropertyDescriptor : BlockPropertyDescriptor<System.Collections.BitArray, System.Collections.BitArray>
    {
        public BitArrayBlockPropertyDescriptor(string id, string name, System.Collections.BitArray defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, BitArrayDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class NullableDoubleBlockPropertyDescriptor : BlockPropertyDescriptor<double?, double?>
    {
        public NullableDoubleBlockPropertyDescriptor(string id, string name, double? defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, NullableDoubleDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class HdrIntensityBlockPropertyDescriptor : BlockPropertyDescriptor<HdrIntensity, HdrIntensity>
    {
        public HdrIntensityBlockPropertyDescriptor(string id, string name, HdrIntensity defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, HdrIntensityDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class MediaLibraryImageItemBlockPropertyDescriptor : BlockPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem>
    {
        public MediaLibraryImageItemBlockPropertyDescriptor(string id, string name, MediaLibraryImageItem defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, MediaLibraryImageItemDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class StringDescriptionPairBlockPropertyDescriptor : BlockPropertyDescriptor<StringDescriptionPair, StringDescriptionPair>
    {
        public StringDescriptionPairBlockPropertyDescriptor(string id, string name, StringDescriptionPair defaultValue, WorkflowPropertyAccess access, string description = null, string category = null, params IBlockDataType[] dataTypes)
            : base(id, name, StringDescriptionPairDataType.Instance, defaultValue, access, description, category, dataTypes)
        {
        }
    }

    public class IndexDescriptionPairBlockPropertyDescriptor : BlockPropertyDescriptor<IndexDescriptionPair, IndexDescriptionPair>
    {
        public IndexDescriptionPairBlockPropertyDescriptor(string id, string name, IndexDescriptionPair defaultValue, WorkflowPropertyAccess access, string description = null, string category = null)
            : base(id, name, IndexDescriptionPairDataType.Instance, defaultValue, access, description, category)
        {
        }
    }
}
