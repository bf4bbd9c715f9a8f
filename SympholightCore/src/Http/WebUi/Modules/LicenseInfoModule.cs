/*
 * Renders the license overview page from the renderer capability level and, when available, the
 * dongle or hardware protection state. The constructor resolves both protection access services
 * from the IoC container and keeps null for any that cannot be resolved. Handle prefers
 * _haspExtendedAccess when present and falls back to _picExtendedAccess, leaving "unknown" texts
 * and zero credits when neither exists. The collected strings are passed to
 * LicenseInfoModuleTemplate and returned as one inline result.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Protection.Pic;
using Torverex.Devices;
using Torverex.License.Contracts.Internal;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides license and feature states.
	/// </summary>
	internal sealed class LicenseInfoModule : IWebUiModule
	{
		private readonly IDirectXCapsUi _directXCapsUi;
		private readonly IHaspExtendedAccess _haspExtendedAccess;
		private readonly IPicExtendedAccess _picExtendedAccess;

		public LicenseInfoModule(IDirectXCapsUi directXCapsUi)
		{
			_directXCapsUi = directXCapsUi;
			// Any exception from the container is swallowed, so a missing registration disables
			// that source instead of failing construction.
			try
			{
				_haspExtendedAccess = IoC.Get<IHaspExtendedAccess>();
			}
			catch (Exception)
			{
				_haspExtendedAccess = null;
			}

			try
			{
				_picExtendedAccess = IoC.Get<IPicExtendedAccess>();
			}
			catch (Exception)
			{
				_picExtendedAccess = null;
			}

			Title = "License Overview";
			Uri = "licenseInfo";
		}

		public string Title { get; }

		public string Uri { get; }

		/// <summary>
		/// The page only reads state and never inspects postInput.
		/// </summary>
		public bool RequiresSharedPostInput => false;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri,
			bool usesAuthentication, NameValueCollection postInput)
		{
			string licenseLevel = "unknown";
			string dongleInfo = "unknown";
			string dongleId = "unknown";
			int creditCount = 0;
			string features = "unknown";

			// Capability values not listed here keep the license level "unknown".
			switch (_directXCapsUi.AvailableCaps)
			{
				case DirectXCapabilities.None:
					licenseLevel = "Not Licensed. Please reinstall.";
					break;

				case DirectXCapabilities.SoftwareRenderer:
					licenseLevel = "Restricted version. Output is disabled.";
					break;

				case DirectXCapabilities.HardwareRenderer:
					licenseLevel = "Full version without content management.";
					break;

				case DirectXCapabilities.HardwareRendererExtended:
					licenseLevel = "Full version with content management.";
					break;

				case DirectXCapabilities.DebuggingFeaturesAvailable:
					licenseLevel = "Developer version. God mode activated.";
					break;
			}

			if (_haspExtendedAccess != null)
			{
				uint? iDongleId = _haspExtendedAccess.GetDongleId();
				uint dongleIdValue = iDongleId.GetValueOrDefault();

				// Formatted as eight upper-case hex digits, so a null id becomes 00000000 and
				// 0x1A2B becomes 00001A2B.
				dongleId = $"{dongleIdValue:X8}";

				// The three discarded outs are unused here; creditCount and dongleFeatures are
				// filled directly by this call.
				if (_haspExtendedAccess.GetCurrentInformation(out bool isChecked, out bool isDeveloper, out int _, out int _, out int _, out creditCount, out ulong dongleFeatures))
				{
					// Check order matters: a developer dongle is reported as such even if
					// isChecked is also true, a nonzero id that is neither counts as an
					// insufficient older dongle, and id zero means no dongle.
					if (isDeveloper)
					{
						dongleInfo = "Developer dongle";
					}
					else if (isChecked)
					{
						dongleInfo = "Lumora Enterprise dongle";
					}
					else if (dongleIdValue != 0)
					{
						dongleInfo = "Insufficient legacy Lumora dongle (no Sympholight license)";
					}
					else
					{
						dongleInfo = "No dongle detected";
					}

					creditCount += 2;
				}
				else
				{
					// On a read failure the credit count is reset to zero, but the dongleFeatures
					// out value is still used for the feature text below.
					dongleInfo = "Dongle read error";
					creditCount = 0;
				}

				DongleFeatures feature = new DongleFeatures(dongleFeatures);
				features = feature.GetCurrentFeaturesText("<no features active>", ", ");
			}
			else if (_picExtendedAccess != null)
			{
				dongleInfo = "Lumora SYMPL Core Hardware Protection";
				dongleId = _picExtendedAccess.GetHardwareId();

				ulong featureSet;
				_picExtendedAccess.GetCurrentInformation(out int _, out creditCount, out featureSet);

				DongleFeatures feature = new DongleFeatures(featureSet);
				features = feature.GetCurrentFeaturesText("<no features active>", ", ");
			}

			var module = new LicenseInfoModuleTemplate(licenseLevel, dongleInfo, dongleId, creditCount, features, null);
			module.PushIndent("\t\t");

			var result = new WebUiInlineResult(Title, module.TransformText(), HttpStatusCode.OK);

			return new IWebUiModuleResult[] { result };
		}
	}
}
