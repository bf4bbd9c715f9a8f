using System.Linq;
using System.Runtime.CompilerServices;

namespace Torverex.Tests
{
    /// <summary>
    /// Creates the log4net repositories that several test classes share once, before any test runs, so that test
    /// classes running in parallel do not race to create the same repository.
    /// </summary>
    internal static class LogRepositories
    {
        [ModuleInitializer]
        internal static void CreateShared()
        {
            foreach (var repository in new[] { "Log", "Notify" })
            {
                if (!log4net.LogManager.GetAllRepositories().Any(r => r.Name == repository))
                {
                    log4net.LogManager.CreateRepository(repository);
                }
            }
        }
    }
}
