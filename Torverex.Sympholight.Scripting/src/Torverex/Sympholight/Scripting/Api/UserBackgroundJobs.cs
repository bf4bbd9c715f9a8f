/*
 * Wraps a script-supplied function, which takes a CancellationToken and returns an object, into a
 * user-defined job from the runtime's job factory, marked as created by a workflow.
 */
using System;
using System.Threading;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using License;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

[ScriptLicenseAttribute(LicenseOptions.Client)]
internal sealed class UserBackgroundJobs : IUserBackgroundJobs
{
	private readonly IUserJobFactory jobFactory;

	public IUserDefinedJob Create(Func<CancellationToken, object> job)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		// A null delegate is rejected after the license check and before the factory is called.
		if (job == null)
		{
			throw new ArgumentNullException(EncryptedStrings.Get(2213));
		}
		return jobFactory.GetUserDefinedJob(job, UserJobCreatorInternal.Workflow);
	}

	internal UserBackgroundJobs()
	{
		jobFactory = ScriptingRuntime.Instance;
		if (jobFactory == null)
		{
			throw new NullReferenceException(EncryptedStrings.Get(1324));
		}
	}
}
