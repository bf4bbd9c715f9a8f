/*
 * Binds the typed runtime property to concrete value types: strings, value-description pairs,
 * secure strings, time-value pair arrays and serializable data. Each class only passes its owner,
 * descriptor and initial value to the base, which stores the value, converts input in SetValue and
 * raises change events. Most constructors require a descriptor typed to the same value type; the
 * value-description pair property accepts any descriptor.
 */
using System;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    internal sealed class StringRuntimeBlockProperty : RuntimeBlockProperty<String>
    {
        public StringRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<String, String> propertyDescriptor, String initialValue)
            : base(owner, propertyDescriptor, initialValue)
        {
        }
    }

    internal sealed class ValueDescriptionPairRuntimeBlockProperty<TValueType> : RuntimeBlockProperty<TValueType>
        where TValueType : Torverex.Base.Data.ValueDescriptionPair
    {
        public ValueDescriptionPairRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor propertyDescriptor, TValueType initialValue)
            : base(owner, propertyDescriptor, initialValue)
        {
        }
    }

    internal sealed class SecureStringRuntimeBlockProperty : RuntimeBlockProperty<System.Security.SecureString>
    {
        public SecureStringRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<System.Security.SecureString, System.Security.SecureString> propertyDescriptor, System.Security.SecureString initialValue)
            : base(owner, propertyDescriptor, initialValue)
        {
        }
    }

    /// <summary>
    /// The base setter detects changes with Equals, which compares arrays by reference: assigning a
    /// new array with equal contents raises the change events, while editing the current array in
    /// place raises none.
    /// </summary>
    public class TimeValuePairArrayRuntimeBlockProperty : RuntimeBlockProperty<TimeValuePair[]>
    {
        public TimeValuePairArrayRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor<TimeValuePair[], TimeValuePair[]> propertyDescriptor, TimeValuePair[] initialValue)
            : base(owner, propertyDescriptor, initialValue)
        {
        }
    }

    internal sealed class SerializableRuntimeBlockProperty<TSerializableType> : RuntimeBlockProperty<TSerializableType>
        where TSerializableType : ISerializableData
    {
        public SerializableRuntimeBlockProperty(RuntimeBlock owner, SerializableBlockPropertyDescriptor<TSerializableType> propertyDescriptor, TSerializableType initialValue)
            : base(owner, propertyDescriptor, initialValue)
        {
        }
    }
}
