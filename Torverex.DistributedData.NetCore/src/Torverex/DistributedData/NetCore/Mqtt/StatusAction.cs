/*
 * Kinds of topic status change, where None is the default value, zero.
 */
using System.Text.Json.Serialization;

namespace Torverex.DistributedData.NetCore.Mqtt;

public enum StatusAction
{
    None,
    Create,
    Update,
    Delete
}
