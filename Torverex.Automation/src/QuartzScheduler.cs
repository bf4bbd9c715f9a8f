/*
 * Owns the Quartz scheduler for the automation module and takes part in feature licensing for the
 * scheduler feature. The constructor files a license request for that feature, and Dispose
 * withdraws it. GrantLicense and RevokeLicense are the request-source callbacks, and they only set
 * or clear the flag in the shared AutomationLicenses. StartScheduler gets a scheduler from the
 * factory, gives it a job factory backed by the service provider, and starts it. StopScheduler
 * shuts the scheduler down and clears Scheduler, so the next start gets a scheduler again.
 */
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Licensing.Features;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quartz;
using Quartz.Impl;
using Quartz.Simpl;

namespace Torverex.Automation
{
    [SingletonService(typeof(QuartzScheduler))]
    public sealed class QuartzScheduler : ILicenseRequestSource<FeatureSetRequest>, IDisposable
    {
        private readonly ISoftwareFeatureLicensor<FeatureSetRequest> _featureLicensor;
        private readonly AutomationLicenses                          _licenses;

        private readonly ILogger                 _logger;
        private readonly IServiceProvider        _serviceProvider;
        private readonly IOptions<QuartzOptions> _quartzOptions;

        private ISchedulerFactory _schedulerFactory;

        public QuartzScheduler(ILoggerFactory                             loggerFactory,
                               ISoftwareFeatureLicensor<FeatureSetRequest> featureLicensor,
                               AutomationLicenses                          licenses,
                               IServiceProvider                            serviceProvider,
                               IOptions<QuartzOptions>                     quartzOptions)
        {
            _featureLicensor =  featureLicensor;
            _licenses        =  licenses;
            _serviceProvider =  serviceProvider;
            _quartzOptions   =  quartzOptions;
            _logger          =  loggerFactory.CreateLogger<QuartzScheduler>();

            _schedulerFactory = new StdSchedulerFactory();

            // The request is made in the constructor, so it exists for this object's whole
            // lifetime until Dispose revokes it.
            _featureLicensor.AddLicenseRequest(new FeatureSetRequest(this, LicensableFeatures.Scheduler));
        }

        public async Task StartScheduler()
        {
            if (!IsRunning)
            {
                Scheduler                 = await _schedulerFactory.GetScheduler();
                // The job factory is set before Start, so jobs are created through the service
                // provider using the configured Quartz options.
                Scheduler.JobFactory      = new MicrosoftDependencyInjectionJobFactory(_serviceProvider, _quartzOptions);
                
                await Scheduler.Start();

                IsRunning = true;
                
                _logger.Log(LogLevel.Information, "Job scheduler started.");
            }
        }

        public async Task StopScheduler()
        {
            if (IsRunning)
            {
                // IsRunning is cleared before the awaited shutdown, so a second StopScheduler call
                // during shutdown sees false and returns at once.
                IsRunning = false;
                // Passing true makes shutdown wait for running jobs to complete.
                await Scheduler.Shutdown(true);
                Scheduler = null;

                _logger.Log(LogLevel.Information, "Job scheduler stopped.");
            }
        }

        public IScheduler Scheduler { get; private set; }
        public bool       IsRunning { get; private set; }

        public void GrantLicense(FeatureSetRequest licenseRequest)
        {
            // This only records the grant; nothing here starts or stops the scheduler.
            _licenses.IsSchedulerLicensed = true;
        }

        public void RevokeLicense(FeatureSetRequest licenseRequest)
        {
            _licenses.IsSchedulerLicensed = false;
        }

        public void Dispose()
        {
            _featureLicensor.RevokeLicenseRequest(this);
        }
    }
}
