using System;

namespace Torverex.DistributedData.NetFramework
{
    /// <summary>
    /// Runs the core's distributed-data client for the lifetime of the core on Windows: Start
    /// enables the instance repository pool, Dispose disables and releases it. (On other platforms
    /// the core enables and disables the pool itself.)
    /// </summary>
    public sealed class ServiceRunner : IDisposable
    {
        private readonly InstanceRepositoryPool _instanceRepositoryPool;
        private bool _isDisposed;

        public ServiceRunner(InstanceRepositoryPool instanceRepositoryPool)
        {
            _instanceRepositoryPool = instanceRepositoryPool ?? throw new ArgumentNullException(nameof(instanceRepositoryPool));
        }

        public void Start()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(ServiceRunner));
            }
            _instanceRepositoryPool.IsEnabled = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _instanceRepositoryPool.IsEnabled = false;
            _instanceRepositoryPool.Dispose();
        }
    }
}
