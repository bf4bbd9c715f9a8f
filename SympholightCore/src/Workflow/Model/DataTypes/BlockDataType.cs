using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// A block data type with its design-time and runtime value types.
    /// </summary>
    /// <typeparam name="TDesignTimeValueType">The design-time value type.</typeparam>
    /// <typeparam name="TRuntimeValueType">The runtime value type.</typeparam>
    public interface IBlockDataType<TDesignTimeValueType, TRuntimeValueType> :
        IBlockDataType, IDesignTimeBlockDataType<TDesignTimeValueType>, IRuntimeBlockDataType<TRuntimeValueType>
    {
    }

    /// <summary>
    /// The base class of all block data types: names the type, converts values to it and creates
    /// the ports and properties of the type.
    /// </summary>
    /// <typeparam name="TDesignTimeValueType">The design-time value type.</typeparam>
    /// <typeparam name="TRuntimeValueType">The runtime value type.</typeparam>
    internal abstract class BlockDataType<TDesignTimeValueType, TRuntimeValueType> :
        IBlockDataTypeInternal, IBlockDataTypeInternal<TDesignTimeValueType, TRuntimeValueType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockDataType{TDesignTimeValueType, TRuntimeValueType}"/> class.
        /// </summary>
        /// <param name="name">The name of the data type.</param>
        /// <param name="isNumericType"><c>true</c> if the type is numeric.</param>
        protected BlockDataType(string name, bool isNumericType)
        {
            Name = name;
            IsNumericType = isNumericType;
        }

        #region Public properties

        public bool IsNumericType { get; }

        public string Name { get; }

        public Type DesignTimeValueType => typeof(TDesignTimeValueType);

        public Type RuntimeValueType => typeof(TRuntimeValueType);

        /// <summary>
        /// Gets the category: bool, number, text, or object for everything else.
        /// </summary>
        public BlockDataTypeCategory DataTypeCategory
        {
            get
            {
                if (typeof(TRuntimeValueType) == typeof(bool))
                {
                    return BlockDataTypeCategory.Bool;
                }
                if (IsNumericType)
                {
                    return BlockDataTypeCategory.Number;
                }
                if (typeof(TRuntimeValueType) == typeof(string))
                {
                    return BlockDataTypeCategory.Text;
                }
                return BlockDataTypeCategory.Object;
            }
        }

        #endregion Public properties

        #region Public methods

        public abstract IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description);

        public abstract IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description);

        public abstract RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes);

        public abstract RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description);

        public abstract BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source);

        public abstract string GetTextValueForDesignTime(TDesignTimeValueType value);

        public abstract string GetTextValueForRuntime(TRuntimeValueType value);

        public abstract bool ParseTextValueForDesignTime(string textValue, TDesignTimeValueType fallbackValue, out TDesignTimeValueType value);

        public abstract bool ParseTextValueForRuntime(string textValue, TRuntimeValueType fallbackValue, out TRuntimeValueType value);

        /// <summary>
        /// Gets the text of the current value of a data port of this type.
        /// </summary>
        public string GetTextValueFromPort(RuntimePort port)
        {
            if (port is RuntimeDataPort<TRuntimeValueType> dataPort)
            {
                return GetTextValueForRuntime(dataPort.CurrentValue);
            }
            return string.Empty;
        }

        /// <summary>
        /// A value of the own design-time type is always convertible; other types are asked of the
        /// inheritor.
        /// </summary>
        public bool CanConvertDesignTime(Type from)
        {
            return from == typeof(TDesignTimeValueType) || CheckCanConvertDesignTime(from);
        }

        public bool CanConvertRuntime(Type from)
        {
            return from == typeof(TRuntimeValueType) || CheckCanConvertRuntime(from);
        }

        public object ConvertDesignTime<TOtherType>(TOtherType from)
        {
            if (from is TDesignTimeValueType same)
            {
                return same;
            }
            if (from == null)
            {
                return default(TDesignTimeValueType);
            }
            if (!CheckCanConvertDesignTime(from.GetType()))
            {
                throw new InvalidOperationException($@"Invalid conversion from '{from.GetType()}' to '{DesignTimeValueType}'");
            }
            return DoConvertDesignTime(from);
        }

        public object ConvertRuntime<TOtherType>(TOtherType from)
        {
            if (from is TRuntimeValueType same)
            {
                return same;
            }
            if (from == null)
            {
                return default(TRuntimeValueType);
            }
            if (!CheckCanConvertRuntime(from.GetType()))
            {
                throw new InvalidOperationException($@"Invalid conversion from '{from.GetType()}' to '{RuntimeValueType}'");
            }
            return DoConvertRuntime(from);
        }

        /// <summary>
        /// Hands the value of a design-time property to the runtime property.
        /// </summary>
        public void AssignDesignTimePropertyValueToRuntime(IDesignTimeBlockProperty source, RuntimeBlockProperty target, object securityToken)
        {
            AssignDesignTimePropertyValueToRuntime((TDesignTimeValueType)source.Value, (RuntimeBlockProperty<TRuntimeValueType>)target, securityToken);
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion Public methods

        #region Protected methods

        protected abstract void AssignDesignTimePropertyValueToRuntime(TDesignTimeValueType designTimeValue, RuntimeBlockProperty<TRuntimeValueType> target, object securityToken);

        protected abstract bool CheckCanConvertDesignTime(Type from);

        protected abstract bool CheckCanConvertRuntime(Type from);

        protected abstract object DoConvertDesignTime<TOtherType>(TOtherType from);

        protected abstract object DoConvertRuntime<TOtherType>(TOtherType from);

        /// <summary>
        /// Clamps a value into a range.
        /// </summary>
        protected static T Limit<T>(T value, T min, T max)
        {
            var comparer = Comparer<T>.Default;
            if (comparer.Compare(value, min) < 0)
            {
                return min;
            }
            if (comparer.Compare(value, max) > 0)
            {
                return max;
            }
            return value;
        }

        #endregion Protected methods
    }
}
