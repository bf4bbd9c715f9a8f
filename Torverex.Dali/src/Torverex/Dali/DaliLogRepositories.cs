namespace Torverex.Dali
{
    using System.Linq;
    using log4net;
    using log4net.Repository.Hierarchy;

    /// <summary>
    /// Creates the log4net repositories that the DALI classes name in
    /// <c>LogManager.GetLogger(repository, name)</c> ("Log", "DALI", "txlog", ...), which log4net
    /// does not create by itself. A repository made here writes to the appenders of the
    /// application's "Log" repository when that one exists.
    /// </summary>
    internal static class DaliLogRepositories
    {
        #region Fields

        private const string ApplicationRepository = "Log";

        private static readonly object SyncRoot = new object();

        #endregion

        #region Public methods

        /// <summary>
        /// Returns <paramref name="repository"/> after making sure that a log4net repository of
        /// this name exists.
        /// </summary>
        public static string Ensure(string repository)
        {
            lock (SyncRoot)
            {
                var repositories = LogManager.GetAllRepositories();
                if (repositories.Any(r => r.Name == repository))
                {
                    return repository;
                }

                var hierarchy = (Hierarchy)LogManager.CreateRepository(repository);
                if (repositories.FirstOrDefault(r => r.Name == ApplicationRepository) is Hierarchy application)
                {
                    hierarchy.Root.Level = application.Root.Level;
                    foreach (var appender in application.Root.Appenders)
                    {
                        hierarchy.Root.AddAppender(appender);
                    }
                }

                hierarchy.Configured = true;
                return repository;
            }
        }

        #endregion
    }
}
