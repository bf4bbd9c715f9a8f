/*
 * Holds a fixed set of stored repositories and has each one report itself through a single shared
 * accessor.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;

namespace SympholightCore
{
    public sealed class RepositoryContainer : IRepositoryContainer
    {
        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;
        private readonly IList<IStoredRepository> _storedRepositories;

        public RepositoryContainer(IStoredRepositoryAccessor storedRepositoryAccessor, IEnumerable<IStoredRepository> repositories)
        {
            if (storedRepositoryAccessor == null)
            {
                throw new ArgumentNullException("storedRepositoryAccessor");
            }

            if (repositories == null)
            {
                throw new ArgumentNullException("repositories");
            }

            _storedRepositoryAccessor = storedRepositoryAccessor;
            // The input is copied into a new list, so it is enumerated once, and later changes to
            // the caller's sequence do not affect which repositories report.
            _storedRepositories = new List<IStoredRepository>(repositories);
        }

        /// <summary>
        /// Repositories report in the order they were supplied; with an empty set this does
        /// nothing.
        /// </summary>
        public void ReportAllRepositories()
        {
            foreach (var storedRepository in _storedRepositories)
            {
                storedRepository.ReportAll(_storedRepositoryAccessor);
            }
        }
    }
}
