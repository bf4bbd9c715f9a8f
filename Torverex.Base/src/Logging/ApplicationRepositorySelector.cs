using System;
using System.Linq;
using System.Reflection;

using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Torverex.Base.Logging
{
    /// <summary>
    /// Repository selector installed by <see cref="LogConfiguration"/>. It hands every call on to the
    /// selector that was in place before; a named repository that does not exist yet is created on
    /// first use and writes to the appenders of the application's "Log" repository.
    /// </summary>
    public class ApplicationRepositorySelector : IRepositorySelector
    {
        #region fields

        private readonly IRepositorySelector inner;
        private readonly Hierarchy applicationHierarchy;
        private readonly object syncRoot = new object();

        #endregion

        #region constructors and destructor

        public ApplicationRepositorySelector(IRepositorySelector inner, Hierarchy applicationHierarchy)
        {
            if (inner == null) throw new ArgumentNullException(nameof(inner));
            if (applicationHierarchy == null) throw new ArgumentNullException(nameof(applicationHierarchy));

            this.inner = inner;
            this.applicationHierarchy = applicationHierarchy;
        }

        #endregion

        #region public

        public event LoggerRepositoryCreationEventHandler LoggerRepositoryCreatedEvent
        {
            add => this.inner.LoggerRepositoryCreatedEvent += value;
            remove => this.inner.LoggerRepositoryCreatedEvent -= value;
        }

        public ILoggerRepository GetRepository(Assembly assembly) => this.inner.GetRepository(assembly);

        public ILoggerRepository GetRepository(string repositoryName)
        {
            lock (this.syncRoot)
            {
                if (this.inner.ExistsRepository(repositoryName))
                    return this.inner.GetRepository(repositoryName);

                var hierarchy = (Hierarchy)this.inner.CreateRepository(repositoryName, typeof(Hierarchy));
                hierarchy.Root.Level = this.applicationHierarchy.Root.Level;
                foreach (var appender in this.applicationHierarchy.Root.Appenders.ToArray())
                    hierarchy.Root.AddAppender(appender);
                hierarchy.Configured = true;
                return hierarchy;
            }
        }

        public ILoggerRepository CreateRepository(Assembly assembly, Type repositoryType) => this.inner.CreateRepository(assembly, repositoryType);

        public ILoggerRepository CreateRepository(string repositoryName, Type repositoryType) => this.inner.CreateRepository(repositoryName, repositoryType);

        public bool ExistsRepository(string repositoryName) => this.inner.ExistsRepository(repositoryName);

        public ILoggerRepository[] GetAllRepositories() => this.inner.GetAllRepositories();

        #endregion
    }
}
