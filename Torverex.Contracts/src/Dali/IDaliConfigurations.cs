/*
 * Builds input configurations from instance types and assigns a configuration to one device,
 * identified by line Guid and short address.
 */
using System;

namespace Torverex.Contracts.Dali
{
    public interface IDaliConfigurations
    {
        IDaliInputConfiguration CreateInputConfiguration(InputInstanceTypes[] instances);

        bool AssignConfiguration(Guid lineId, byte shortAddress, IDaliDeviceConfiguration configuration);
    }
}
