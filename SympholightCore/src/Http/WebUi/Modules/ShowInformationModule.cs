using System;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Scripting.Compatibility;
using System.Collections.Specialized;
using System.Globalization;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Sympholight.EDmx;
using SympholightCore.ShowManagement.Persistence;


namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides functionality added by the module 'Show Information'.
	/// </summary>
	/// <seealso cref="IWebUiModule" />
	internal sealed class ShowInformationModule : IWebUiModule
	{
		private readonly IShowFileManager _showFileManager;
		private readonly ISystemModel _systemModel;
		private readonly LayoutModel _layoutModel;
		private readonly IDevicesManager _devicesManager;
		private readonly RuntimeContent _runtimeContent;

		private readonly CreditManager _creditManager = IoC.Get<CreditManager>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ShowInformationModule"/> class.
		/// </summary>
		/// <param name="showFileManager">The show file manager to access the show file.</param>
		/// <param name="systemModel">The system model.</param>
		/// <param name="layoutModel">The layout model.</param>
		/// <param name="devicesManager">The devices manager.</param>
		/// <param name="runtimeContent">The runtime content of the project.</param>
		public ShowInformationModule(IShowFileManager showFileManager, ISystemModel systemModel, LayoutModel layoutModel, IDevicesManager devicesManager, RuntimeContent runtimeContent)
		{
			_showFileManager = showFileManager;
			_systemModel = systemModel;
			_layoutModel = layoutModel;
			_devicesManager = devicesManager;
			_runtimeContent = runtimeContent;

			Title = "Project Information";
			Uri = "projectInformation";
		}

		/// <summary>
		/// Gets a well-readable title of the module.
		/// </summary>
		/// <value>The title of the module.</value>
		/// <remarks>This will be used for the module menu and as headline of the module web page.</remarks>
		public string Title { get; }

		/// <summary>
		/// Gets the shortened URI of the module that allows for distinct identification of modules.
		/// </summary>
		/// <value>The URI of the module.</value>
		/// <remarks>This will be appended to the request URI path of the module menu and others.</remarks>
		public string Uri { get; }

		/// <summary>
		/// Indicates whether the module wants to read the post input or not.
		/// </summary>
		public bool RequiresSharedPostInput => false;

		/// <summary>
		/// Called by the administrative Web user interface when the URL that is related to
		/// this module is requested.
		/// </summary>
		/// <param name="context">The current HTTP context.</param>
		/// <param name="callingMenu">The menu that has linked to the page.</param>
		/// <param name="shortUri">The remaining URI after the first menu URI.</param>
		/// <param name="usesAuthentication">if set to <c>true</c> the Web interface uses authentication.</param>
		/// <param name="postInput">Data that has been read from the post input stream or null.</param>
		/// <returns>
		/// The result of the request or null if the URI has not been handled.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// Thrown if the context is in invalid state (e.g. mixed GET and post output).
		/// </exception>
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			// Only the module root is handled; any deeper path returns null so the request counts
			// as unhandled.
			if (!string.IsNullOrEmpty(shortUri) && shortUri != "/")
			{
				return null;
			}

			var showName = _showFileManager.ShowName;
			if (string.IsNullOrEmpty(showName))
			{
				showName = "<empty>";
			}

			// InvalidSaveDate marks a project that has no known save time.
			var saveDate = _showFileManager.ShowSaveTimestamp != ShowFileManager.InvalidSaveDate
				? _showFileManager.ShowSaveTimestamp.ToString("yyyy/MM/dd, HH:mm:ss", CultureInfo.InvariantCulture)
				: "unknown";

			var layoutCount = _layoutModel.Layouts.Count;
			var topFxCount = 0;
			var topPixCount = 0;
			var topDmxCount = 0;

			// Only devices whose type has a layout descriptor count as fixtures; the others add
			// nothing to any total.
			for (var i = 0; i < _systemModel.Devices.Count; i++)
			{
				var systemDevice = _systemModel.Devices[i];
				var layoutDescriptor = systemDevice.Type.LayoutDescriptor;
				if (layoutDescriptor != null)
				{
					topFxCount++;
					// Pixels are the product of the three function counts, e.g. 10 x 4 x 1 gives
					// 40.
					topPixCount += (layoutDescriptor.FunctionCountX * layoutDescriptor.FunctionCountY * layoutDescriptor.FunctionCountZ);

					var busInterface = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
					// A device without a sole DMX slave interface or a footprint attribute adds no
					// DMX channels but still counts as a fixture.
					var footprint = busInterface?.FindAttribute(DmxSlaveBusInterface.Footprint) as IAttributeAccessor<int>;
					if (footprint != null)
					{
						topDmxCount += footprint.Value;
					}
				}
			}

			var layoutSummary = $"{layoutCount} layout{CorrectPluralHandling(layoutCount)} with {topFxCount} fixture{CorrectPluralHandling(topFxCount)}, containing {topPixCount} pixel{CorrectPluralHandling(topPixCount)} and {topDmxCount} DMX channel{CorrectPluralHandling(topDmxCount)}";

			var devices = _devicesManager.GetInterfaces();
			var allDevices = 0;
			var onlineDevices = 0;
			// Only interfaces tied to a system device count; an online device is one that also has
			// a live device.
			for (var i = 0; i < devices.Length; i++)
			{
				if (devices[i].SystemDevice != null)
				{
					allDevices++;
					if (devices[i].LiveDevice != null)
					{
						onlineDevices++;
					}
				}
			}

			var deviceSummary = $"{allDevices} in the project, {onlineDevices} are online";

			var sequences = _runtimeContent.GetAllInstances(Sequence.Class);

			var runningVideos = 0;
			var finishingVideos = 0;

			for (var i = 0; i < sequences.Count; i++)
			{
				var sequence = sequences[i];
				if (sequence.GetPropertyValue<PlaybackState, PlaybackState>(Sequence.PropertyPlaybackState) != PlaybackState.Stopped)
				{
					runningVideos++;
				}

				if (sequence.GetPropertyValue(Sequence.PropertyFinishing))
				{
					finishingVideos++;
				}
			}

			var sequenceSummary = $"{sequences.Count} in the project, {runningVideos} are running, {finishingVideos} are finishing";

			// When credits are missing, the configured count is shown as existing plus needed,
			// e.g. 8 available and 2 needed reads "10 configured".
			var creditSummary = $"{_creditManager.ExistingCredits} credits available, {_creditManager.CreditsInUse} configured";
			if (_creditManager.AdditionalCreditsNeeded > 0)
			{
				creditSummary = $"{_creditManager.ExistingCredits} credits available, {_creditManager.ExistingCredits + _creditManager.AdditionalCreditsNeeded} configured, {_creditManager.AdditionalCreditsNeeded} more credits required";
			}

			var template = new ShowInformationModuleTemplate(showName, saveDate, layoutSummary, deviceSummary,
															 creditSummary,
															 (onlineDevices < allDevices),
															 _creditManager.AdditionalCreditsNeeded > 0,
															 sequenceSummary);

			template.PushIndent("\t\t");
			var result = new WebUiInlineResult(Title, template.TransformText(), System.Net.HttpStatusCode.OK);
			return new[] { result };
		}

		/// <summary>
		/// Returns "s" for every count but 1, so 0 reads "0 layouts".
		/// </summary>
		private static string CorrectPluralHandling(int count)
		{
			return count != 1 ? "s" : string.Empty;
		}
	}
}
