/*
 * Polls every registered license source, keeps one current grant per source, and publishes their
 * combined state. StartAsync asks each source whether and how often to re-check it, reads every
 * source once in order, and starts a polling loop for each source that asked for one. A change in
 * any grant calls ForwardCurrentLicenseGrants. That method hands the per-source array to the
 * feature licensors, merges it into one grant copied onto the shared LicenseInformation, and
 * publishes the deduplicated summaries under "LicenseStatus" through the instance repository pool.
 * StopAsync cancels the loops and waits only briefly for them.
 */
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Licensing.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;
using MQTTnet.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torverex.DistributedData;
namespace Torverex.HostedService.Licensing;

[HostedService]
internal sealed class LicensingService : IHostedService, IDisposable
{
    /// <summary>
    /// Shared license state; it receives the merged grant and is notified after each forward.
    /// </summary>
    private readonly LicenseInformation _licenseInformation;
    private readonly InstanceRepositoryPool _instanceRepositoryPool;
    /// <summary>
    /// Serializes the reads of _currentLicenseGrant in ForwardCurrentLicenseGrants, because polling
    /// loops for different sources can forward at the same time.
    /// </summary>
    private readonly object _forwardLicensesLock = new();

    private readonly ILicenseSource[] _licenseSources;
    private readonly ISoftwareFeatureLicensorInternal[] _featureLicensors;

    /// <summary>
    /// These four arrays are parallel to _licenseSources and share its index; each polling loop
    /// writes only its own slot.
    /// </summary>
    private readonly bool[] _shouldCheckRegularly;
    private readonly int[] _checkIntervals;
    private readonly LicenseGrant[] _currentLicenseGrant;
    private readonly Task[] _regularCheckTasks;
    private CancellationTokenSource? _regularCheckCancellationTokenSource;

    private MQTTnet.MqttApplicationMessage _licensingStatusMessage = new MQTTnet.MqttApplicationMessage();

    public LicensingService(LicenseInformation licenseInformation, IEnumerable<ILicenseSource> licenseSources, IEnumerable<ISoftwareFeatureLicensorInternal> featureLicensors, InstanceRepositoryPool instanceRepositoryPool)
    {
        _licenseInformation = licenseInformation;
        _instanceRepositoryPool = instanceRepositoryPool;

        _licenseSources = licenseSources.ToArray();
        _featureLicensors = featureLicensors.ToArray();

        _shouldCheckRegularly = new bool[_licenseSources.Length];
        _checkIntervals = new int[_licenseSources.Length];
        _currentLicenseGrant = new LicenseGrant[_licenseSources.Length];
        _regularCheckTasks = new Task[_licenseSources.Length];

        // Every slot starts as LicenseGrant.Empty, so the merge and summary loops never meet null
        // before a source has been read.
        for (var i = 0; i < _licenseSources.Length; i++)
        {
            _currentLicenseGrant[i] = LicenseGrant.Empty;
        }
    }

    public void Dispose()
    {
        _regularCheckCancellationTokenSource?.Dispose();
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // A source left from an earlier start is disposed first, and a new one is created, because
        // a cancelled source cannot be reset.
        _regularCheckCancellationTokenSource?.Dispose();
        _regularCheckCancellationTokenSource = new CancellationTokenSource();

        for (var i = 0; i < _licenseSources.Length; i++)
        {
            // The source fills the interval slot through the out parameter; Task.Delay later uses
            // it as milliseconds.
            _shouldCheckRegularly[i] = _licenseSources[i].ShouldCheckRegularly(out _checkIntervals[i]);
        }

        // The first reads run on a pool thread, so the returned task completes once every source
        // has been read once and its loop has been scheduled.
        return Task.Run(() =>
        {
            for (var i = 0; i < _licenseSources.Length; i++)
            {
                // Each polling closure captures its own copy of the index rather than the shared
                // loop variable.
                var index = i;
                // A null grant counts as Empty. Forwarding after each source means consumers see
                // partial results while the remaining sources are still being read.
                _currentLicenseGrant[index] = _licenseSources[index].GetCurrentLicenseGrant() ?? LicenseGrant.Empty;
                ForwardCurrentLicenseGrants();

                if (_shouldCheckRegularly[index])
                {
                    _regularCheckTasks[index] = Task.Run(async () =>
                    {
                        while (!_regularCheckCancellationTokenSource.IsCancellationRequested)
                        {
                            // When cancellation is requested, Task.Delay throws, which ends the
                            // loop and leaves the task cancelled; StopAsync absorbs this.
                            await Task.Delay(_checkIntervals[index], _regularCheckCancellationTokenSource.Token);
                            if (!_regularCheckCancellationTokenSource.IsCancellationRequested)
                            {
                                // A change is detected by reference, so a source that returns its
                                // cached object when nothing changed causes no forward, while a
                                // new but equal object still forwards.
                                var cached = _currentLicenseGrant[index];
                                _currentLicenseGrant[index] = _licenseSources[index].GetCurrentLicenseGrant() ?? LicenseGrant.Empty;

                                if (!ReferenceEquals(cached, _currentLicenseGrant[index]))
                                {
                                    ForwardCurrentLicenseGrants();
                                }
                            }
                        }
                    }, _regularCheckCancellationTokenSource.Token);
                }
                else
                {
                    // A completed task keeps the array free of nulls for the Task.WaitAll call in
                    // StopAsync.
                    _regularCheckTasks[index] = Task.CompletedTask;
                }
            }
        }, cancellationToken);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            try
            {
                _regularCheckCancellationTokenSource?.Cancel();
                // Waits at most 100 ms; loops still running after that are left to notice the
                // cancellation on their own. The AggregateException raised by cancelled tasks is
                // swallowed.
                Task.WaitAll(_regularCheckTasks, 100, CancellationToken.None);
            }
            catch (AggregateException)
            {
            }
        }, cancellationToken);
    }

    private void ForwardCurrentLicenseGrants()
    {
        // The set drops summary entries that more than one source reports.
        HashSet<string> additionalInformation = new HashSet<string>();

        LicenseGrant grant;
        string value;

        lock (_forwardLicensesLock)
        {
            for (var i = 0; i < _featureLicensors.Length; i++)
            {
                // Each licensor receives the whole per-source array, not the merged grant.
                _featureLicensors[i].UpdateFromCurrentLicenses(_currentLicenseGrant);
            }

            grant = LicenseGrant.UnionFrom(_currentLicenseGrant);

            for (var i = 0; i < _currentLicenseGrant.Length; i++)
            {
                var summary = _currentLicenseGrant[i].LicenseSummary;
                for (var j = 0; j < summary.Count; j++)
                {
                    additionalInformation.Add(summary[j]);
                }
            }
        }

        // Every field is copied from the merged grant before the single update notification is
        // raised.
        _licenseInformation.IsLicensed = grant.AllowsBasicFeatures;
        _licenseInformation.SourceName = grant.SourceName;
        _licenseInformation.EnableDeveloperMode = grant.EnableDeveloperMode;
        _licenseInformation.DmxCredits = grant.ProvidedDmxCredits;
        _licenseInformation.AutomationCredits = grant.ProvidedAutomationCredits;
        _licenseInformation.LicensedFeatureFlags = grant.LicensedFeatures;
        _licenseInformation.LicenseSummary = grant.ToString();
        _licenseInformation.OnLicenseInformationUpdated();

        // This is null when no source reports a summary; entries "Basic" and "DmxCredits=512" give
        // "Basic,DmxCredits=512", in set enumeration order.
        value = additionalInformation.Count > 0 ? string.Join(',', additionalInformation) : null;
        _instanceRepositoryPool.SetAdditionalInformation("LicenseStatus", value);
    }
}
