/*
 * Forwards Dali configuration requests from scripts to the access provider held by
 * ScriptServiceLocator and returns its results unchanged. The class keeps no state of its own, so
 * every call depends on that locator's provider.
 */
using System;
using Torverex.Contracts.Dali;
using Torverex.Sympholight.Scripting.Management;

namespace Torverex.Sympholight.Scripting.Providers
{
    public class DaliConfigurations : IDaliConfigurations
    {
        public IDaliInputConfiguration CreateInputConfiguration(
            InputInstanceTypes[] instances)
        {
            return ScriptServiceLocator.DaliAccessProvider.ConfigurationsCreateInputConfiguration(instances);
        }

        public bool AssignConfiguration(
            Guid lineId,
            byte shortAddress,
            IDaliDeviceConfiguration configuration)
        {
            return ScriptServiceLocator.DaliAccessProvider.ConfigurationsAssignConfiguration(
                lineId,
                shortAddress,
                configuration);
        }
    }
}
