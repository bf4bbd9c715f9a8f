/*
 * Ties the injected InstanceRepositoryPool's IsEnabled flag to the host lifetime, turning it on at
 * host start and off at host stop.
 */
namespace App.RepositoryPools {
    using Torverex.DistributedData;
    using Torverex.Fundamentals.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using System.Threading;
    using System.Threading.Tasks;

    [HostedService]
    internal sealed class RepositoryPoolService : IHostedService {

        private readonly InstanceRepositoryPool pool;

        public RepositoryPoolService(InstanceRepositoryPool pool) {
            this.pool = pool;
        }

        public Task StartAsync(CancellationToken cancellationToken) {
            // Finishes at once with a completed task; the cancellation token is not consulted.
            pool.IsEnabled = true;
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) {
            // Called on host shutdown; the pool stays disabled afterwards.
            pool.IsEnabled = false;
            return Task.CompletedTask;
        }
    }
}
