/*
 * Decides whether a reply counts as a multihop response. The manufacturer id, command class and
 * device id form the key into a static table, which the static constructor fills once, and the
 * response type must be in that key's set. The table holds a single key with one response type.
 */
namespace Torverex.Devices.Rdm.Logic {
using System.Collections.Generic;

/// <summary>
/// DiscoveryUniqueBranchChecker.
/// It will be used for multihop cases.
/// </summary>
internal sealed class DiscoveryUniqueBranchChecker
{
    /// <summary>
    /// Keyed by manufacturer id, device id and command class together; each value is the set of
    /// response types accepted for that key.
    /// </summary>
    private static readonly Dictionary<RdmUid, HashSet<ushort>> _rdmUidMultihopResponseType;

    static DiscoveryUniqueBranchChecker()
    {
        _rdmUidMultihopResponseType = new Dictionary<RdmUid, HashSet<ushort>> { {
            new RdmUid
            {
                ManufactureId = 0x4F4C,
                DeviceId = 0x01000000,
                CommandClass = 0x3B,
            },
            new HashSet<ushort>
            {
                0x0104
            }
        }
        };
    }

    /// <summary>
    /// IsMultihopResponse.
    /// </summary>
    /// <param name="manufactureId">manufactureId.</param>
    /// <param name="commandClass">commandClass.</param>
    /// <param name="deviceId">deviceId.</param>
    /// <param name="responseType">responseType.</param>
    /// <returns>bool.</returns>
    public static bool IsMultihopResponse(ushort manufactureId, ushort commandClass, uint deviceId, ushort responseType)
    {
        RdmUid rdmUid = new RdmUid
        {
            ManufactureId = manufactureId,
            CommandClass = commandClass,
            DeviceId = deviceId,
        };
        // Returns false when the key is missing or its set lacks the response type, so no new key
        // or set is ever created here.
        return _rdmUidMultihopResponseType.TryGetValue(rdmUid, out HashSet<ushort> responseTypeList) &&
            responseTypeList.Contains(responseType);
    }
}
}
