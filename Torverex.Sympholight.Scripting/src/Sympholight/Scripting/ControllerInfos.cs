/*
 * Looks up controllers for scripts through ScriptingContext.Controllers and wraps each hit in a
 * new ControllerInfo. Callers therefore get a fresh wrapper object on every call, even for the
 * same controller. Each method runs the scripting license check for itself before the lookup. The
 * single-item lookups turn a null result into ControllerInfoNotFoundException, while the list
 * methods return an array that may be empty.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;
using System;
using System.Reflection;

namespace Sympholight.Scripting;
[LicenseRequirement(LicenseOptions.None)]
sealed class ControllerInfos : IControllerInfos
{
	public IControllerInfo GetControllerInfoByDisplayName(string displayName)
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		IControllerInfo controllerInfo = ScriptingContext.Controllers.GetControllerInfoByDisplayName(displayName);
		if (controllerInfo != null)
		{
			return new ControllerInfo(controllerInfo);
		}
		// A null display name is concatenated as an empty string, giving the message "Failed to
		// get controller info by DisplayName ''".
		throw new ControllerInfoNotFoundException("Failed to get controller info by DisplayName '" + displayName + "'");
	}
	public IControllerInfo GetControllerInfoByIp(string ip)
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		IControllerInfo controllerInfo = ScriptingContext.Controllers.GetControllerInfoByIp(ip);
		if (controllerInfo != null)
		{
			return new ControllerInfo(controllerInfo);
		}
		throw new ControllerInfoNotFoundException("Failed to get controller info by Ip '" + ip + "'");
	}
	public IControllerInfo GetControllerInfoById(Guid id)
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		IControllerInfo controllerInfo = ScriptingContext.Controllers.GetControllerInfoById(id);
		if (controllerInfo != null)
		{
			return new ControllerInfo(controllerInfo);
		}
		// The Guid is interpolated in its default hyphenated string form.
		throw new ControllerInfoNotFoundException($"Failed to get controller info by Id '{id}'");
	}
	/// <summary>
	/// Because of params, a call with no arguments passes an empty filter array rather than null.
	/// </summary>
	public IControllerInfo[] GetControllerInfosByType(params ControllerTypeFilter[] controllerTypeFilter)
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		// Unlike the single lookups, this does not throw when nothing matches; each hit is
		// wrapped in ControllerInfo in a new array.
		var controllerInfos = ScriptingContext.Controllers.GetControllerInfosByType(controllerTypeFilter);
		var result = new IControllerInfo[controllerInfos.Length];
		for (int i = 0; i < controllerInfos.Length; i++)
		{
			result[i] = new ControllerInfo(controllerInfos[i]);
		}
		return result;
	}
	public IControllerInfo[] GetControllerInfos()
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		var controllerInfos = ScriptingContext.Controllers.GetControllerInfos();
		// Sized from Count rather than Length, because the full list comes back as a count-based
		// collection, unlike the array returned by the type query.
		var result = new IControllerInfo[controllerInfos.Count];
		for (int i = 0; i < controllerInfos.Count; i++)
		{
			result[i] = new ControllerInfo(controllerInfos[i]);
		}
		return result;
	}
}
