/*
 * Flat DALI access in which each method bears an IDaliLines or IDaliConfigurations member name
 * prefixed with Lines or Configurations, with the same parameters.
 */
using System;
using Torverex.Contracts.Dali;

namespace Torverex.Contracts.Providers
{
    public interface IDaliAccessProvider
    {
        /// <summary>
        /// Typed object, so readers must cast it back to whatever was set.
        /// </summary>
        object DaliManager { get; set; }

        int LinesCount { get; }

        ILine LinesGetById(Guid id);
        ILine LinesGetByIdentifier(string identifier);
        ILine[] LinesGetAllLines();

        IDaliInputConfiguration ConfigurationsCreateInputConfiguration(InputInstanceTypes[] instances);

        bool ConfigurationsAssignConfiguration(Guid lineId, byte shortAddress, IDaliDeviceConfiguration configuration);
    }
}
