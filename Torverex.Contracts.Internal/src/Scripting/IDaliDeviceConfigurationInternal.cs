/*
 * Extends the Dali device configuration with a read-only, string-keyed bag of properties.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.Scripting
{
    public interface IDaliDeviceConfigurationInternal : Dali.IDaliDeviceConfiguration
    {
        IReadOnlyDictionary<string, object> Properties { get; }
    }
}
