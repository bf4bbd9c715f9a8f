using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using SympholightCore.Http.WebUi.Templates;
using System;
using System.Collections.Specialized;
using System.IO;
using SympholightCore.Http.Core;
using Torverex.Content.MediaLibrary;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides functionality added by the module 'Storage and Media'.
	/// </summary>
	/// <seealso cref="IWebUiModule" />
	internal sealed class StorageModule : IWebUiModule
	{
		private readonly IShowFileManager _showFileManager;
		private readonly ISynchronizationTarget _synchronizationTarget;
		private readonly MediaManager _mediaManager;
		private static readonly string[] _sizeSuffixes = { "Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

		/// <summary>
		/// Initializes a new instance of the <see cref="StorageModule"/> class.
		/// </summary>
		/// <param name="showFileManager">The show file manager to access the show file.</param>
		/// <param name="synchronizationTarget">The runtime synchronization target.</param>
		/// <param name="mediaManager">The media object manager.</param>
		public StorageModule(IShowFileManager showFileManager, ISynchronizationTarget synchronizationTarget, MediaManager mediaManager)
		{
			_showFileManager = showFileManager;
			_synchronizationTarget = synchronizationTarget;
			_mediaManager = mediaManager;

			Title = "Device Storage and Media";
			Uri = "storage";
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
			// Only the module root is handled; deeper paths return null.
			if (!string.IsNullOrEmpty(shortUri) && shortUri != "/")
			{
				return null;
			}

			var successMessage = default(string);
			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				NameValueCollection nvcPostInput;

				// This module reads the POST body itself, which is why it does not ask for the
				// shared post input.
				using (var reader = new StreamReader(context.Request.InputStream, System.Text.Encoding.UTF8))
				{
					var formInput = reader.ReadToEnd();
					nvcPostInput = System.Web.HttpUtility.ParseQueryString(formInput);
				}

				// An unknown or missing actionId does nothing and the page is shown without a
				// message.
				switch (nvcPostInput["actionId"])
				{
					case "unloadShow":
						// Both actions run on the synchronization target so they do not race with
						// the running show.
						_synchronizationTarget.ExecuteSynchronized(() => _showFileManager.CreateNewShow(true));
						successMessage = "The project has successfully been deleted.";
						break;
					case "tidyUpMediaLibrary":
						_synchronizationTarget.ExecuteSynchronized(() => _mediaManager.TidyUp(_showFileManager.GetUsedMediaItems()));
						successMessage = "All unused media content has been removed.";
						break;
				}
			}

			var allDrives = DriveInfo.GetDrives();
			var libraryDirectory = new DirectoryInfo(_mediaManager.LibraryRootPath);
			DriveInfo driveInfo = null;
			// Walks up from the library folder until a folder equals a drive root, so the drive
			// holding the media library is found; if none matches, driveInfo stays null.
			for (; libraryDirectory != null && driveInfo == null; libraryDirectory = libraryDirectory.Parent)
			{
				for (var i = 0; i < allDrives.Length; i++)
				{
					if (libraryDirectory.FullName.Equals(allDrives[i].RootDirectory.FullName))
					{
						driveInfo = allDrives[i];
						break;
					}
				}
			}

			int progress;
			string progressText;
			if (driveInfo != null)
			{
				var free = driveInfo.AvailableFreeSpace;
				var total = driveInfo.TotalSize;
				// Used share in percent, e.g. 100 GB total with 25 GB free gives 75.
				progress = (int)(((total - free)*100d)/total);
				progressText = SizeSuffix(free) + " of " + SizeSuffix(total) + " available";
			}
			else
			{
				// The drive was not found, so an empty bar and "unknown" are shown.
				progress = 0;
				progressText = "unknown";
			}

			var template = new StorageModuleTemplate(progress, progressText, successMessage);

			var result = new WebUiInlineResult(Title, template.TransformText(), System.Net.HttpStatusCode.OK);
			return new[] { result };
		}

		/// <summary>
		/// Divides by 1024 while the rounded result is at least 1, e.g. 1536 gives "1.5 KB"; plain
		/// bytes use the default number format.
		/// </summary>
		private static string SizeSuffix(long value)
		{
			// Negative values get a minus sign and the size of their absolute value.
			if (value < 0) { return "-" + SizeSuffix(-value); }

			var i = 0;
			var f = (decimal)value;
			while (Math.Round(f / 1024) >= 1)
			{
				f /= 1024;
				i++;
			}
			return i != 0 ? $"{f:n1} {_sizeSuffixes[i]}" : $"{f:n} {_sizeSuffixes[i]}";
		}
	}
}
