using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Scripting.Compatibility;
using SympholightCore.Http.WebUi.Templates;
using SympholightCore.Backup;
using System;
using System.Collections.Specialized;
using SympholightCore.Http.Core;
using Torverex.DistributedData.NetFramework;
using SympholightCore.AppConfiguration;


namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides functionality added by the module 'Show Upload'.
	/// </summary>
	/// <seealso cref="IWebUiModule" />
	/// <seealso cref="ShowUploadHandler.ShowUploadHandler" />
	internal class ShowUploadModule : IWebUiModule
	{
		private readonly IShowFileManager _showFileManager;
		private readonly ISynchronizationTarget _synchronizationTarget;
		private readonly IPathHelper _pathHelper;
		private readonly ModelLifetimeManager _modelLifetimeManager;
		private readonly IBackupManager _backupManager;
		private readonly DataHubClient _dataHubClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShowUploadModule"/> class.
		/// </summary>
		/// <param name="showFileManager">The show file manager to access the show file.</param>
		/// <param name="synchronizationTarget">The runtime synchronization target.</param>
		/// <param name="pathHelper">The path helper.</param>
		/// <param name="modelLifetimeManager">The model lifetime manager.</param>
		/// <param name="backupManager">The backup management instance.</param>
		public ShowUploadModule(IShowFileManager showFileManager, ISynchronizationTarget synchronizationTarget, IPathHelper pathHelper, ModelLifetimeManager modelLifetimeManager, IBackupManager backupManager)
		{
			_showFileManager = showFileManager;
			_synchronizationTarget = synchronizationTarget;
			_pathHelper = pathHelper;
			_modelLifetimeManager = modelLifetimeManager;
			_backupManager = backupManager;
			_dataHubClient = IoC.Get<DataHubClient>();

			Title = "Upload";
			Uri = "upload";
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
			var errorMessage = default(string);
			var successMessage = default(string);
			// Both upload routes are matched against the full path including the module's own
			// segment.
			var handleFileHandlerUpload = shortUri == "/" + Uri + "/fileHandler.html";
			var handleJsonFileHandlerUpload = shortUri == "/" + Uri + "/jsonFileHandler.html";


			// Only a POST to one of the two upload routes starts an upload; anything else just
			// renders the upload page.
			if (context.Request.HttpMethod == HttpMethod.Post &&
				(handleFileHandlerUpload || handleJsonFileHandlerUpload))
			{
				int statusCode;
				string message;

				// The status code decides success; the returned text becomes the success or error
				// message and message goes to the JSON templates.
				var result = ShowUploadHandler.ShowUploadHandler.HandleUploadedShow(context, _pathHelper, _backupManager, _synchronizationTarget, _showFileManager, false, out statusCode, out message);
				// Only exactly 200 counts as success; any other code, including other 2xx codes,
				// is shown as an error.
				var isSuccess = statusCode.Equals(200);

				if (isSuccess)
				{
					successMessage = result;
				}
				else
				{
					errorMessage = result;
				}

				// The JSON route answers with a bare template and closes the response; the plain
				// route falls through and renders the full page with the message.
				if (handleJsonFileHandlerUpload)
				{
					var contentToSend = !isSuccess ? (new JsonFileUploadErrorTemplate(message, errorMessage)).TransformText() : (new JsonFileUploadSuccessTemplate(message, successMessage)).TransformText();
					
					context.SendAndClose(contentToSend, "text/html");
					return AdministrativeWebUi.AlreadyHandledResult;
				}
			}

			// As on the download page, unsaved changes in either model are flagged before a new
			// project replaces them.
			var template = new ShowUploadModuleTemplate(_modelLifetimeManager.IsDirty || _dataHubClient.IsDirty, errorMessage, successMessage);

			return new IWebUiModuleResult[] { new WebUiInlineResult(Title, template.TransformText(), System.Net.HttpStatusCode.OK) };
		}
	}
}
