using Torverex.DistributedData;
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;

namespace Hosting.RepositoryPool
{
  /// <summary>
  /// Provides a background service to connect to the distributed data pool.
  /// </summary>
  [Torverex.Fundamentals.DependencyInjection.HostedService]
  internal sealed class RepositoryPoolHostedService : IHostedService
  {
    private readonly InstanceRepositoryPool instanceRepositoryPool;

    /// <summary>
    /// Initializes a new instance of the <see cref="RepositoryPoolHostedService"/>
    /// class using the specified instance repository pool.
    /// </summary>
    /// <param name="instanceRepositoryPool">The <see cref="InstanceRepositoryPool"/> to attach as external provider.</param>
    public RepositoryPoolHostedService(InstanceRepositoryPool instanceRepositoryPool)
    {
      this.instanceRepositoryPool = instanceRepositoryPool;
    }

    /// <summary>
    /// Called when the service was started.
    /// </summary>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/> that is signaled when the service should stop.</param>
    /// <returns>The task to execute while the service is running.</returns>
    public Task StartAsync(CancellationToken cancellationToken)
    {
      // The pool is only switched on here and stays on until the host stops, so work done in the
      // pool is tied to the host's lifetime.
      instanceRepositoryPool.IsEnabled = true;

      // Completes synchronously; the token is not observed because there is nothing to wait for.
      return Task.CompletedTask;
    }

    /// <summary>
    /// Called when the service should be stopped.
    /// </summary>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/> that is signaled when the service should stop.</param>
    /// <returns>The task to execute while the service is running.</returns>
    public Task StopAsync(CancellationToken cancellationToken)
    {
      // Turning the pool off is the only shutdown step; any pending work inside the pool is left
      // to the pool itself.
      instanceRepositoryPool.IsEnabled = false;

      return Task.CompletedTask;
    }
  }
}
