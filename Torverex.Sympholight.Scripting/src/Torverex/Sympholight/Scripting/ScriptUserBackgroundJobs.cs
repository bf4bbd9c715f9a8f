using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using Torverex.Contracts;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Marks this wrapper with the Runtime licence option, while each call still checks Core at run
    /// time.
    /// </summary>
    [LicenseOption(LicenseOptions.Runtime)]
    internal sealed class ScriptUserBackgroundJobs : IUserBackgroundJobs
    {
        /// <summary>
        /// Captured once at construction. A factory registered later is not picked up by this
        /// instance.
        /// </summary>
        private readonly Contracts.Internal.UserAccess.IUserJobFactory jobFactory;

        internal ScriptUserBackgroundJobs()
        {
            // Read from the locator, whose setters accept only the first non-null value. Once set,
            // the factory here stays stable.
            jobFactory = ScriptServiceLocator.UserJobFactory;
            // Fails at construction rather than on the first Create, so a missing registration
            // shows up early.
            if (jobFactory == null)
            {
                throw new NullReferenceException(@"DI Fail: internal property ""A:ISX.E"" does not exist");
            }
        }

        /// <summary>
        /// Creates a new user defined background job
        /// </summary>
        /// <param name="job">Function to be invoked</param>
        /// <returns>A new user job</returns>
        /// <exception cref="ArgumentNullException">The parameter job is null</exception>
        public IUserDefinedJob Create(Func<CancellationToken, object> job)
        {
            // The licence check runs before argument validation, so an unlicensed caller gets the
            // licence failure even when passing null.
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());

            if (job == null)
            {
                // Rejected here so that the factory never receives a null delegate.
                throw new ArgumentNullException(nameof(job));
            }

            // Tags the job as user-created, so the factory can tell it apart from jobs the system
            // starts.
            return jobFactory.GetUserDefinedJob(job, Contracts.Internal.UserAccess.UserJobCreatorInternal.User);
        }
    }
}
