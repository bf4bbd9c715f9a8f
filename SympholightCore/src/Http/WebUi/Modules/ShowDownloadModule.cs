using Torverex.Base;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Scripting.Compatibility;
using System;
using System.Collections.Specialized;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;
using Torverex.DistributedData.NetFramework;
using SympholightCore.AppConfiguration;


namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides functionality added by the module 'Download'.
	/// </summary>
	/// <seealso cref="IWebUiModule" />
	internal sealed class ShowDownloadModule : IWebUiModule
	{
		private readonly IShowFileManager _showFileManager;
		private readonly ISynchronizationTarget _synchronizationTarget;
		private readonly ModelLifetimeManager _modelLifetimeManager;
		private readonly DataHubClient _dataHubClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShowDownloadModule"/> class.
		/// </summary>
		/// <param name="showFileManager">The show file manager to access the show file.</param>
		/// <param name="synchronizationTarget">The runtime synchronization target.</param>
		/// <param name="modelLifetimeManager">The model lifetime manager.</param>
		public ShowDownloadModule(IShowFileManager showFileManager, ISynchronizationTarget synchronizationTarget, ModelLifetimeManager modelLifetimeManager)
		{
			_showFileManager = showFileManager;
			_synchronizationTarget = synchronizationTarget;
			_modelLifetimeManager = modelLifetimeManager;

			_dataHubClient = IoC.Get<DataHubClient>();

			Title = "Download";
			Uri = "download";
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
			// Strips the module's own segment, e.g. "/download/show.hfp?x=1" becomes
			// "/show.hfp?x=1" before the query is cut off.
			shortUri = shortUri.Replace("/" + Uri, string.Empty);
			var parametersIndex = shortUri.IndexOf('?');
			if (parametersIndex > -1)
			{
				shortUri = shortUri.Substring(0, parametersIndex);
			}

			// Both file routes write the response themselves and close it; any other path falls
			// through to the normal download page.
			switch (shortUri)
			{
				case "/show.lprj":
					context.Response.AddHeader("Content-Disposition", "attachment");
					// show.lprj is sent as text and show.hfp as binary; the only difference passed
					// to SaveToStream is its second argument.
					context.Response.ContentType = "application/text";
					// Saving runs on the synchronization target so the show cannot change while it
					// is streamed.
					_synchronizationTarget.ExecuteSynchronized(() => _showFileManager.SaveToStream(context.Response.OutputStream, false, false));
					// The response is closed here, so the AlreadyHandledResult tells the web UI
					// not to write anything more.
					context.Response.Close();
					return AdministrativeWebUi.AlreadyHandledResult;
				case "/show.hfp":
					context.Response.AddHeader("Content-Disposition", "attachment");
					context.Response.ContentType = "application/octet-stream";
					_synchronizationTarget.ExecuteSynchronized(() => _showFileManager.SaveToStream(context.Response.OutputStream, true, false));
					context.Response.Close();
					return AdministrativeWebUi.AlreadyHandledResult;
			}

			// The page warns about unsaved changes when either the model or the data hub client
			// reports itself dirty.
			var template = new ShowDownloadModuleTemplate(_modelLifetimeManager.IsDirty || _dataHubClient.IsDirty);

			var result = new WebUiInlineResult(Title, template.TransformText(), System.Net.HttpStatusCode.OK);
			return new[] { result };
		}
	}
}
