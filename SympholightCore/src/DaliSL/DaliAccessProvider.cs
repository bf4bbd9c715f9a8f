using System;
using System.Linq;
using Torverex.Contracts.Dali;
using Torverex.Contracts.Providers;

namespace SympholightCore.DaliSL
{
    /// <summary>
    /// Gives scripts access to the DALI lines and device configurations of the DALI manager that
    /// the core hands over in <see cref="DaliManager"/>. Lines are passed out as proxies holding
    /// their id and their display name as identifier. Until a manager is set there are no lines
    /// and no configuration can be assigned.
    /// </summary>
    internal sealed class DaliAccessProvider : IDaliAccessProvider
    {
        public object DaliManager { get; set; }

        private IExternalDaliManager Manager => DaliManager as IExternalDaliManager;

        public int LinesCount => Manager?.GetDaliLinesCount() ?? 0;

        public ILine LinesGetById(Guid id)
        {
            return CreateProxy(Manager?.GetDaliLine(id));
        }

        public ILine LinesGetByIdentifier(string identifier)
        {
            return CreateProxy(Manager?.GetDaliLine(identifier));
        }

        public ILine[] LinesGetAllLines()
        {
            var lines = Manager?.GetDaliLines();
            return lines == null ? new ILine[0] : lines.Where(l => l != null).Select(CreateProxy).ToArray();
        }

        public IDaliInputConfiguration ConfigurationsCreateInputConfiguration(InputInstanceTypes[] instances)
        {
            return new DaliInputConfiguration(instances);
        }

        public bool ConfigurationsAssignConfiguration(Guid lineId, byte shortAddress, IDaliDeviceConfiguration configuration)
        {
            var manager = Manager;
            return manager != null && manager.AssignLineDeviceConfiguration(lineId, shortAddress, configuration);
        }

        private static ILine CreateProxy(ExternalDaliLine line)
        {
            return line == null ? null : new LineScriptingProxy(line.LineId, line.DisplayName);
        }
    }
}
