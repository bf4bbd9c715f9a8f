/*
 * Lets scripts create background jobs through the job factory stored in ScriptServiceLocator. The
 * constructor captures the factory and throws if it has not been set. Create checks the licence,
 * rejects a null delegate, and passes the cancellable job to the factory tagged with
 * UserJobCreatorInternal.Default.
 */
using Torverex.Contracts;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;

using System;
using System.Reflection;

namespace Torverex.Sympholight.Scripting
{
    [YLK(LicenseOptions.Trial | LicenseOptions.Full)]
    internal sealed class UserBackgroundJobs : IUserBackgroundJobs
    {
        private readonly IUserJobFactory jobFactory;

        /// <summary>
        /// The factory is captured once here, so every later Create uses this instance even if the
        /// locator is set afterwards.
        /// </summary>
        internal UserBackgroundJobs()
        {
            jobFactory = ScriptServiceLocator.UserJobFactory;

            if (jobFactory == null)
                throw new NullReferenceException(SNK.P(1365));
        }

        public IUserDefinedJob Create(Func<System.Threading.CancellationToken, object> job)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());

            if (job == null)
                throw new ArgumentNullException(SNK.P(4186));

            return jobFactory.GetUserDefinedJob(job, UserJobCreatorInternal.Default);
        }
    }
}
