/*
 * Tracks each license source's latest grant in arrays indexed like the sources, hands the whole
 * grant set to every feature licensor and publishes a deduplicated summary to the repository pool.
 * StartAsync reads each source's polling preference, then StartChecks fetches every grant once and
 * starts a delay loop for the sources that asked for regular checks. StopAsync cancels those
 * loops. syncRoot serialises licensor updates and summary reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Licensing.Features;
using Microsoft.Extensions.Hosting;

namespace LicenseMonitoring
{
    [HostedService]
    internal sealed class LicenseRefreshService : IHostedService, IDisposable
    {
        private readonly InstanceRepositoryPool repositoryPool;
        private readonly Object syncRoot;
        private readonly ILicenseSource[] licenseSources;
        private readonly ISoftwareFeatureLicensorInternal[] featureLicensors;
        private readonly Boolean[] checkRegularly;
        /// <summary>
        /// Poll interval in milliseconds per source, as given to Task.Delay. It is read only where
        /// checkRegularly is true.
        /// </summary>
        private readonly Int32[] checkIntervals;
        private readonly LicenseGrant[] licenseGrants;
        private readonly Task[] checkTasks;

        private CancellationTokenSource cancellation;

        public LicenseRefreshService(IEnumerable<ILicenseSource> sources, IEnumerable<ISoftwareFeatureLicensorInternal> licensors, InstanceRepositoryPool pool)
        {
            repositoryPool = pool;

            licenseSources = sources.ToArray();
            featureLicensors = licensors.ToArray();
            checkRegularly = new Boolean[licenseSources.Length];
            checkIntervals = new Int32[licenseSources.Length];
            licenseGrants = new LicenseGrant[licenseSources.Length];
            checkTasks = new Task[licenseSources.Length];

            // Every slot starts as LicenseGrant.Empty, so licensors and the summary loop never see
            // null before the first fetch.
            for (Int32 i = 0; i < licenseSources.Length; i++)
            {
                licenseGrants[i] = LicenseGrant.Empty;
            }

            syncRoot = new Object();
        }

        public void Dispose() => cancellation?.Dispose();

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Disposing the previous source lets the service start again after a stop. The token
            // argument only keeps Task.Run from starting if it is already cancelled.
            cancellation?.Dispose();
            cancellation = new CancellationTokenSource();

            for (Int32 i = 0; i < licenseSources.Length; i++)
            {
                checkRegularly[i] = licenseSources[i].ShouldCheckRegularly(out checkIntervals[i]);
            }

            return Task.Run(StartChecks, cancellationToken);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.Run(StopChecks, cancellationToken);

        private void PublishLicenses()
        {
            HashSet<String> summary = new HashSet<String>();

            lock (syncRoot)
            {
                for (Int32 i = 0; i < featureLicensors.Length; i++)
                {
                    featureLicensors[i].UpdateFromCurrentLicenses(licenseGrants);
                }

                for (Int32 i = 0; i < licenseGrants.Length; i++)
                {
                    IReadOnlyList<String> grantSummary = licenseGrants[i].LicenseSummary;

                    for (Int32 j = 0; j < grantSummary.Count; j++)
                    {
                        summary.Add(grantSummary[j]);
                    }
                }
            }

            // The HashSet merges duplicates. For example, summaries ["A","B"] and ["B"] give "A,B"
            // or "B,A", since set order is not guaranteed. With no entries at all, null is passed
            // instead.
            repositoryPool.SetAdditionalInformation(Strings.Decoder.Get(-1880249492 ^ -1880244286), summary.Count > 0 ? String.Join(',', summary) : null);
        }

        private void StartChecks()
        {
            for (Int32 i = 0; i < licenseSources.Length; i++)
            {
                // Each loop captures its own index copy rather than the advancing i. Publishing
                // after every fetch means N sources cause N initial publications, each seeing only
                // the grants fetched so far.
                Int32 index = i;
                licenseGrants[index] = licenseSources[index].GetCurrentLicenseGrant() ?? LicenseGrant.Empty;
                PublishLicenses();

                if (checkRegularly[index])
                {
                    async Task RunCheckLoop()
                    {
                        while (!cancellation.IsCancellationRequested)
                        {
                            await Task.Delay(checkIntervals[index], cancellation.Token);

                            // Task.Delay throws when cancelled mid-wait, which ends the task as
                            // cancelled. This check covers cancellation that arrives just as the
                            // delay completes.
                            if (cancellation.IsCancellationRequested)
                            {
                                break;
                            }

                            LicenseGrant previous = licenseGrants[index];
                            licenseGrants[index] = licenseSources[index].GetCurrentLicenseGrant() ?? LicenseGrant.Empty;

                            // Changes are detected by reference: a source returning the same grant
                            // object skips publishing, while a new object with equal content still
                            // republishes.
                            if (ReferenceEquals(previous, licenseGrants[index]))
                            {
                                continue;
                            }

                            PublishLicenses();
                        }
                    }

                    checkTasks[index] = Task.Run(RunCheckLoop, cancellation.Token);
                }
                else
                {
                    checkTasks[index] = Task.CompletedTask;
                }
            }
        }

        private void StopChecks()
        {
            try
            {
                cancellation?.Cancel();
                // Waits at most 100 ms; loops still running after that are not awaited. The
                // AggregateException raised by cancelled loops is swallowed.
                Task.WaitAll(checkTasks, 100, CancellationToken.None);
            }
            catch (AggregateException)
            {
                // ignored
            }
        }
    }
}
