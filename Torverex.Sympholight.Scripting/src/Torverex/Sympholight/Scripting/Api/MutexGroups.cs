/*
 * Lets scripts list mutex groups and drive a single group by id: play, stop, pause, resume and
 * step between sequences. Every command resolves the group through GetMutexGroup. That helper
 * throws MutexGroupNotFoundException, with the id formatted into the message, when the content
 * provider returns no group. A bad id therefore never reaches a call on null.
 */
using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Content;
using Torverex.Contracts.Providers;
using License;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

[ScriptLicenseAttribute(LicenseOptions.Professional)]
internal sealed class MutexGroups : IMutexGroups
{
	private readonly IRuntimeContentProvider runtimeContentProvider;

	public IMutexGroup[] GetMutexGroups()
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		// A new array is built on each call from the provider's current groups.
		return Enumerable.ToArray(runtimeContentProvider.MutexGroups);
	}

	public IMutexGroup GetMutexGroupBy(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		return GetMutexGroup(mutexGroupId);
	}

	public void Play(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		GetMutexGroup(mutexGroupId).Play();
	}

	public void Stop(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		GetMutexGroup(mutexGroupId).Stop();
	}

	public void Pause(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		GetMutexGroup(mutexGroupId).Pause();
	}

	public void Resume(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		// Resume is carried out by the group's Continue method.
		GetMutexGroup(mutexGroupId).Continue();
	}

	public void NextSequence(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		GetMutexGroup(mutexGroupId).NextSequence();
	}

	public void PreviousSequence(int mutexGroupId)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		GetMutexGroup(mutexGroupId).PreviousSequence();
	}

	private IMutexGroup GetMutexGroup(int mutexGroupId)
	{
		// GetCurrentMethod here names this helper, so its own license entry is checked on top of
		// the caller's.
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		IMutexGroup mutexGroup = runtimeContentProvider.GetMutexGroup(mutexGroupId);
		if (mutexGroup == null)
		{
			throw new global::Torverex.Contracts.Exceptions.MutexGroupNotFoundException(string.Format(Resources.MutexGroupNotFoundException, mutexGroupId));
		}
		return mutexGroup;
	}

	internal MutexGroups()
	{
		runtimeContentProvider = ScriptingRuntime.Instance;
		if (runtimeContentProvider == null)
		{
			// The constructor throws ArgumentNullException when the runtime provides no content
			// provider.
			throw new ArgumentNullException(EncryptedStrings.Get(2220));
		}
	}
}
