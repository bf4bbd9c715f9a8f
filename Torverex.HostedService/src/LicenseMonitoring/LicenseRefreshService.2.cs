using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Licensing.Features;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseMonitoring
{
    [HostedService]
    internal sealed class LicenseRefreshService :
        IHostedService, IDisposable
    {
        private readonly InstanceRepositoryPool repositoryPool;
        private readonly object syncRoot;

        private readonly ILicenseSource[] licenseSources;
        private readonly ISoftwareFeatureLicensorInternal[] softwareFeatureLicensors;
        private readonly bool[] shouldCheckRegularly;
        private readonly int[] regularCheckPeriodMilliseconds;
        private readonly LicenseGrant[] currentLicenseGrants;
        private readonly Task[] periodicCheckTasks;

        private CancellationTokenSource cancellationTokenSource;

        public LicenseRefreshService(
            IEnumerable<ILicenseSource> licenseSources,
            IEnumerable<ISoftwareFeatureLicensorInternal> softwareFeatureLicensors,
            InstanceRepositoryPool repositoryPool)
        {
            syncRoot = new object();
            this.repositoryPool = repositoryPool;
            this.licenseSources = licenseSources.ToArray();
            this.softwareFeatureLicensors = softwareFeatureLicensors.ToArray();

            shouldCheckRegularly = new bool[this.licenseSources.Length];
            regularCheckPeriodMilliseconds = new int[this.licenseSources.Length];
            currentLicenseGrants = new LicenseGrant[this.licenseSources.Length];
            periodicCheckTasks = new Task[this.licenseSources.Length];
            for (int i = 0; i < this.licenseSources.Length; i++)
                currentLicenseGrants[i] = LicenseGrant.Empty;
        }

        public void Dispose()
        {
            cancellationTokenSource?.Dispose();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();

            for (int i = 0; i < licenseSources.Length; i++)
                shouldCheckRegularly[i] = licenseSources[i].ShouldCheckRegularly(out regularCheckPeriodMilliseconds[i]);

            return Task.Run(Start, cancellationToken);
        }
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.Run(Stop, cancellationToken);
        }

        private void Start()
        {
            for (int i = 0; i < licenseSources.Length; i++)
            {
                int index = i;

                currentLicenseGrants[index] = licenseSources[index].GetCurrentLicenseGrant() ?? LicenseGrant.Empty;
                UpdateClientApplication();

                if (shouldCheckRegularly[index])
                {
                    periodicCheckTasks[index] = Task.Run(async () =>
                    {
                        while (!cancellationTokenSource.IsCancellationRequested)
                        {
                            await Task.Delay(regularCheckPeriodMilliseconds[index], cancellationTokenSource.Token);

                            if (cancellationTokenSource.IsCancellationRequested)
                                break;

                            var oldLicenseGrant = currentLicenseGrants[index];
                            var newLicenseGrant = licenseSources[index].GetCurrentLicenseGrant() ?? LicenseGrant.Empty;
                            currentLicenseGrants[index] = newLicenseGrant;
                            if (!ReferenceEquals(oldLicenseGrant, newLicenseGrant))
                                UpdateClientApplication();
                        }
                    }, cancellationTokenSource.Token);
                }
                else
                {
                    periodicCheckTasks[index] = Task.CompletedTask;
                }
            }
        }
        private void Stop()
        {
            try
            {
                cancellationTokenSource?.Cancel();
                Task.WaitAll(periodicCheckTasks, 100, CancellationToken.None);
            }
            catch (AggregateException)
            {
                // If any tasks are canceled, those should be counted as success.
            }
        }

        private void UpdateClientApplication()
        {
            var licenseSummaries = new HashSet<string>();
            lock (syncRoot)
            {
                for (int i = 0; i < softwareFeatureLicensors.Length; i++)
                    softwareFeatureLicensors[i].UpdateFromCurrentLicenses(currentLicenseGrants);
                for (int i = 0; i < currentLicenseGrants.Length; i++)
                {
                    var currentLicenseSummaries = currentLicenseGrants[i].LicenseSummary;
                    for (int j = 0; j < currentLicenseSummaries.Count; j++)
                        licenseSummaries.Add(currentLicenseSummaries[j]);
                }
            }

            repositoryPool.SetAdditionalInformation(
                SoftwareFeatureInformation.LicenseSummaryKey,
                licenseSummaries.Count > 0 ? string.Join(',', licenseSummaries) : null);
        }
    }
}
