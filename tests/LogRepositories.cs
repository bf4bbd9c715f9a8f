using System.Linq;
using System.Runtime.CompilerServices;

namespace Torverex.Tests
{
    /// <summary>
    /// Creates the log4net repositories that the program's logging set-up would create and that the tested classes log
    /// to. "Log" and "Notify" are created once before any test runs; other names through <see cref="Ensure"/>, which
    /// test classes running in parallel may call at the same time.
    /// </summary>
    internal static class LogRepositories
    {
        private static readonly object Sync = new object();

        [ModuleInitializer]
        internal static void CreateShared() => Ensure("Log", "Notify");

        public static void Ensure(params string[] repositories)
        {
            lock (Sync)
            {
                foreach (var repository in repositories)
                {
                    if (!log4net.LogManager.GetAllRepositories().Any(r => r.Name == repository))
                    {
                        log4net.LogManager.CreateRepository(repository);
                    }
                }
            }
        }
    }
}
