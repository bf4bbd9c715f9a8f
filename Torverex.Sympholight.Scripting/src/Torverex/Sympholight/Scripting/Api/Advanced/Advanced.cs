/*
 * Exposes one shared user background jobs provider through a property that checks the scheduler
 * job license on every read before returning it.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using Torverex.Contracts.UserAccess;
using Torverex.Sympholight.Scripting.Management;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api.Advanced
{
	/// <summary>
	/// Experimental classes for api beginners.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class advanced
	{
		/// <summary>
		/// Created once when the type initializes and handed to every caller.
		/// </summary>
		private static readonly IUserBackgroundJobs _userBackgroundJobs = new Providers.UserBackgroundJobs();
		public static IUserBackgroundJobs UserBackgroundJobs
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api_SchedulerJob, MethodBase.GetCurrentMethod());
				return _userBackgroundJobs;
			}
		}
	}
}
