/*
 * Script-facing controller lookups that query the locator's controller info provider and wrap each
 * result in ControllerInfo. Every method first runs the license check as a getter for the current
 * method. The single lookups by display name, IP or id throw ControllerInfoNotFoundException when
 * the provider returns null, so scripts never get null. The list methods map the provider's array
 * one to one, keeping its order and length.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;

	using Torverex.Contracts.Devices;
	using Torverex.Contracts.Exceptions;
	using Torverex.Sympholight.Scripting.Management;
	using global::License.Attributes;

	[ScriptLicense(License.Contracts.Internal.LicenseOptions.ScriptReadValues)]
	internal sealed class ControllerInfos : IControllerInfos
	{
		/// <summary>
		/// The display name is handed to the provider as given; any matching rules belong to the
		/// provider.
		/// </summary>
		public IControllerInfo GetControllerInfoByDisplayName(string displayName)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			IControllerInfo controllerInfo = ScriptServiceLocator.ControllerInfoProvider
				.GetControllerInfoByDisplayName(displayName);

			if (controllerInfo != null)
			{
				return new ControllerInfo(controllerInfo);
			}

			// The message includes the value that was searched for, so a null name shows as an
			// empty gap in the text.
			throw new ControllerInfoNotFoundException($"A controller with the display name {displayName} could not be found.");
		}

		public IControllerInfo GetControllerInfoByIp(string ip)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			// The IP stays a string here; any parsing is left to the provider.
			IControllerInfo controllerInfo = ScriptServiceLocator.ControllerInfoProvider.GetControllerInfoByIp(ip);

			if (controllerInfo != null)
			{
				return new ControllerInfo(controllerInfo);
			}

			throw new ControllerInfoNotFoundException($"A controller with the IP address {ip} could not be found.");
		}

		public IControllerInfo GetControllerInfoById(Guid id)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			IControllerInfo controllerInfo = ScriptServiceLocator.ControllerInfoProvider.GetControllerInfoById(id);

			if (controllerInfo != null)
			{
				return new ControllerInfo(controllerInfo);
			}

			// The message shows the Guid in its default string format.
			throw new ControllerInfoNotFoundException($"A controller with the id {id} could not be found.");
		}

		/// <summary>
		/// Every entry from the provider is wrapped in ControllerInfo, as in the other lookups.
		/// </summary>
		public IControllerInfo[] GetControllerInfosByType(params ControllerTypeFilter[] controllerTypeFilter)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			// With no filters the params array is empty, not null, and it is passed to the
			// provider as is.
			var list = ScriptServiceLocator.ControllerInfoProvider.GetControllerInfosByType(controllerTypeFilter);

			// An empty array from the provider gives an empty result; a null entry in it makes the
			// ControllerInfo constructor throw ArgumentNullException.
			var result = new IControllerInfo[list.Length];

			for (int i = 0; i < list.Length; i++)
			{
				result[i] = new ControllerInfo(list[i]);
			}

			return result;
		}

		public IControllerInfo[] GetControllerInfos()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			// The provider's array is used only for reading; every element is wrapped in a new
			// array.
			var list = ScriptServiceLocator.ControllerInfoProvider.GetControllerInfos();

			var result = new IControllerInfo[list.Length];

			for (int i = 0; i < list.Length; i++)
			{
				result[i] = new ControllerInfo(list[i]);
			}

			return result;
		}
	}
}
