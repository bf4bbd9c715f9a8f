/*
 * Adds MinValue and MaxValue bounds to an attribute descriptor. The IComparable constraint lets
 * values be ordered against those bounds.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    public interface IRangeAttributeDescriptor<TValueType> : IAttributeDescriptor<TValueType>
        where TValueType : IComparable<TValueType>
    {
        TValueType MinValue { get; }

        TValueType MaxValue { get; }
    }
}
