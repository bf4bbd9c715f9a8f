/*
 * Lets scripts wrap a cancellable delegate as a user-defined job through the user job factory
 * taken from the service locator at construction. The class is marked obsolete.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;
	using System.Reflection;
	using System.Threading;
	using Torverex.Contracts.Internal.UserAccess;
	using Torverex.Contracts.UserAccess;
	using global::License.Attributes;
	using Torverex.License.Contracts.Internal;
	using Sympholight.Scripting.Management;

	[ScriptLicense(LicenseOptions.ScriptExtension)]
	[Obsolete("This class is deprecated and will be removed, soon.")]
	internal sealed class UserBackgroundJobs : IUserBackgroundJobs
	{
		private readonly IUserJobFactory _userJobFactory;

		#region Create + Cleanup
		//---------------------------------------------------

		internal UserBackgroundJobs()
		{
			// The factory is captured once, and construction fails with NullReferenceException if
			// the locator has none, so Create can use it without a null check.
			_userJobFactory = ScriptServiceLocator.UserJobFactory;
			if (_userJobFactory == null)
			{
				throw new NullReferenceException("The IUserJobFactory must not be null.");
			}
		}
		//---------------------------------------------------
		#endregion

		public IUserDefinedJob Create(Func<CancellationToken, object> job)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			// A null delegate is rejected before it reaches the factory.
			if (job == null)
			{
				throw new ArgumentNullException(nameof(job));
			}

			// the creator plays no role when loaded by script
			return _userJobFactory.GetUserDefinedJob(job, UserJobCreatorInternal.Generic);
		}
	}
}
