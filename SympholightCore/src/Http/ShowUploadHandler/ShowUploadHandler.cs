/*
 * Receives POST uploads under /ShowUpload/ and stores them as media files, a media library
 * description, project or backup files, or fixture library files. A media library upload merges
 * its item tree into the live library. Items whose files are already on disk are added at once;
 * the rest wait in a shared pending list. Each later media file upload moves one file into place,
 * and a pending item is attached once all its files exist. Library changes, project loading and
 * fixture import run through the synchronization target, and the pending list is guarded by
 * locking it. HandleUploadedShow is static and takes all its collaborators as arguments.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Content;
using log4net;
using SympholightCore.Backup;
using SympholightCore.Http.Core;

namespace SympholightCore.Http.ShowUploadHandler
{
	internal sealed class ShowUploadHandler : IHttpRequestHandler
	{
		private readonly IShowFileManager _showFileManager;
		private readonly MediaManager _mediaManager;
		private readonly ISynchronizationTarget _synchronizationTarget;
		/// <summary>
		/// Items from the last media library upload that still lack files on disk. It is filled by
		/// CreateOrFindMatchInLibrary and drained by MediaFile uploads. Every access happens inside
		/// lock(_pendingItems).
		/// </summary>
		private readonly List<IMediaLibraryItemInternal> _pendingItems = new List<IMediaLibraryItemInternal>();
		private readonly ILog _log = LogManager.GetLogger("Log", "Project File Upload");

		/// <summary>
		/// Set by each successful media library upload and reset to null when that upload throws.
		/// It is read only within the same request.
		/// </summary>
		private MediaLibraryXml _currentMediaLibraryXml;
		private readonly IPathHelper _pathHelper;
		private readonly IBackupManager _backupManager;
		
		public ShowUploadHandler(IShowFileManager showFileManager, MediaManager mediaManager, ISynchronizationTarget synchronizationTarget,
								 IPathHelper pathHelper, IBackupManager backupManager)
		{
			_showFileManager = showFileManager;
			_mediaManager = mediaManager;
			_synchronizationTarget = synchronizationTarget;
			_pathHelper = pathHelper;
			_backupManager = backupManager;
		}

		public string Key
		{
			get { return "/ShowUpload/"; }
		}

		public bool RequiresAuthentication(HttpServer server, string url)
		{
			// Every sub-path of this handler requires authentication, whatever the URL.
			return true;
		}

		public void Handle(HttpContext context)
		{
			if (context.Request.HttpMethod != HttpMethod.Post)
			{
				context.CloseWithHttpError(HttpStatusCode.BadRequest, "Only POST requests are allowed for this handler.");
				return;
			}

			// Unescapes the URL and strips the Key prefix to get the sub-command. For example,
			// "/ShowUpload/MediaFile" becomes "MediaFile".
			string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Remove(0, Key.Length);

			switch (path)
			{
				case "MediaFile":
					// The upload is first written to a uniquely named temporary file in the
					// library root, so a partial transfer never sits under a real target name.
					string tempUploadFile = Path.Combine(_mediaManager.LibraryRootPath, "Upload_" + Guid.NewGuid().ToString() + ".bin");
					try
					{
						string fileName;
						bool success;

						using (FileStream uploadStream = new FileStream(tempUploadFile, FileMode.Create, FileAccess.Write, FileShare.None))
						{
							success = context.ReceiveFile(uploadStream, Int64.MaxValue, out fileName);
						}

						// The status is sent to the client before the file is placed, so a later
						// placement or library step does not change the response.
						if (success && !string.IsNullOrEmpty(fileName))
						{
							context.Response.StatusCode = (int) HttpStatusCode.OK;
							context.SendAndClose("Media file has been received successfully.", "text/plain");
						}
						else
						{
							context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
							context.SendAndClose("Error receiving media file.", "text/plain");
						}

						if (!string.IsNullOrEmpty(fileName))
						{
							// The client-supplied name is combined with the library root. The
							// result must stay inside that root and must not already exist, or the
							// file is discarded.
							string targetFilePath = Path.Combine(_mediaManager.LibraryRootPath, fileName);

							if (success && IsInsideFolder(_mediaManager.LibraryRootPath, targetFilePath) && !File.Exists(targetFilePath))
							{
								lock (_pendingItems)
								{
									// Only a file whose full path equals one of a pending item's
									// expected paths is kept. For a video item these are the
									// thumbnail, the transcoded file and the transcoded file plus
									// ".xml"; for an image item, the first two.
									for (int i = 0; i < _pendingItems.Count; i++)
									{
										IMediaLibraryItemInternal mediaItem = _pendingItems[i];

										IMediaLibraryImageItemInternal imageItem = mediaItem as IMediaLibraryImageItemInternal;
										IMediaLibraryVideoItemInternal videoItem = mediaItem as IMediaLibraryVideoItemInternal;

										bool filesCompleted = false;
										if (videoItem != null)
										{
											if (targetFilePath != videoItem.ThumbnailPath
												&& targetFilePath != videoItem.TranscodedFilePath
												&& targetFilePath != videoItem.TranscodedFilePath + ".xml")
											{
												continue;
											}

											// Once the temp file has been moved for one item, a
											// later matching item finds the target existing and
											// skips the move.
											if (!File.Exists(targetFilePath))
											{
												File.Move(tempUploadFile, targetFilePath);
											}

											filesCompleted = File.Exists(videoItem.ThumbnailPath)
															 && File.Exists(videoItem.TranscodedFilePath)
															 && File.Exists(videoItem.TranscodedFilePath + ".xml");
										}
										else if (imageItem != null)
										{
											if (targetFilePath != imageItem.ThumbnailPath
												&& targetFilePath != imageItem.TranscodedFilePath)
											{
												continue;
											}

											if (!File.Exists(targetFilePath))
											{
												File.Move(tempUploadFile, targetFilePath);
											}

											filesCompleted = File.Exists(imageItem.ThumbnailPath)
															 && File.Exists(imageItem.TranscodedFilePath);
										}

										// When all expected files exist, the item is attached
										// under its parent or at the top level, the library is
										// saved and a change is raised. It then leaves the pending
										// list, and the loop stops at the first completed item.
										if (filesCompleted)
										{
											_synchronizationTarget.ExecuteSynchronized(() =>
											{
												if (mediaItem.Parent != null)
												{
													mediaItem.Parent.AddChild(mediaItem);
												}
												else
												{
													_mediaManager.Library.AddElement(mediaItem);
												}
												_mediaManager.SaveLibraryToXml();
												_mediaManager.FireLibraryChanged(null);
											});

											_pendingItems.RemoveAt(i);
											break;
										}
									}
								}
							}
						}

						// This always runs. After a successful move nothing is left at the temp
						// path, and File.Delete does not throw for a missing file.
						File.Delete(tempUploadFile);
					}
					catch (Exception ex)
					{
						// Cleanup failures are swallowed so the error response is still sent.
						try { File.Delete(tempUploadFile); }
						catch (Exception) { }
						context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
						context.SendAndClose("Error receiving media file: " + ex.Message, "text/plain");
					}
					break;
				case "MediaLibrary":
					try
					{
						bool success;

						// The whole library description is buffered in memory and parsed from the
						// start of the buffer.
						using (MemoryStream stream = new MemoryStream())
						{
							string fileName;
							success = context.ReceiveFile(stream, Int64.MaxValue, out fileName);
							if (success)
							{
								stream.Seek(0, SeekOrigin.Begin);
								_currentMediaLibraryXml = MediaLibraryXml.FromXml(stream);
							}
						}

						if (success)
						{
							lock (_pendingItems)
							{
								_synchronizationTarget.ExecuteSynchronized(() =>
								{
									// Top-level elements get a null parent before the relation
									// fix-up, so CreateOrFindMatchInLibrary treats them as roots.
									foreach (var element in _currentMediaLibraryXml.Elements)
									{
										element.Parent = null;
										MediaManager.FixParentChildRelation(element);
									}

									// Items still pending from an earlier library upload are
									// dropped, and only the new description decides what is
									// pending.
									_pendingItems.Clear();

									foreach (var element in _currentMediaLibraryXml.Elements)
									{
										this.MergeToLibrary(element);
									}

									_mediaManager.SaveLibraryToXml();
									_mediaManager.FireLibraryChanged(null);
								});
							}

							context.Response.StatusCode = (int) HttpStatusCode.OK;
							// The response body lists, one per line, the Id of each media item
							// that FindById cannot resolve after the merge. These include the
							// items still waiting for files. An empty body means every item is
							// present.
							var mediaItems = MediaManager.GetMediaItems(_currentMediaLibraryXml);
							var missingItems = new StringBuilder();

							for (int i = 0; i < mediaItems.Count; i++)
							{
								if (_mediaManager.FindById(mediaItems[i].Id) == null)
								{
									missingItems.AppendLine(mediaItems[i].Id.ToString());
								}
							}

							context.SendAndClose(missingItems.ToString(), "text/plain");
						}
						else
						{
							context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
							context.SendAndClose("Error receiving media library.", "text/plain");
						}
					}
					catch (Exception ex)
					{
						_currentMediaLibraryXml = null;
						context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
						context.SendAndClose("Error receiving media library: " + ex.Message, "text/plain");
					}
					break;
				case "BackupFile":
				case "ShowFile":
					// Both sub-paths share one routine and differ only in the isBackup flag passed
					// to it.
					bool isBackup = path.Equals("BackupFile");
					int statusCode;
					string uploadedFileName;
					string activityLogEntryText = HandleUploadedShow(context, _pathHelper, _backupManager, _synchronizationTarget, _showFileManager, isBackup, out statusCode, out uploadedFileName, _log);
					context.Response.StatusCode = statusCode;
					context.SendAndClose(activityLogEntryText, "text/plain");

					break;

				case "FixtureLibraryFile":
					try
					{
						using (var stream = new MemoryStream())
						{
							// The fixture library is buffered in memory and imported from the
							// start of the buffer. The import runs in the synchronized context
							// before the stream is disposed.
							bool success = context.ReceiveFile(stream, Int64.MaxValue, out var fileName);
							if (success)
							{
								stream.Seek(0, SeekOrigin.Begin);
								_synchronizationTarget.ExecuteSynchronized(() =>
								{
									_showFileManager.LibraryManager.ImportFromStream(stream);
								});
								context.Response.StatusCode = (int) HttpStatusCode.OK;
								context.SendAndClose("Fixture library file has been received successfully.", "text/plain");
							}
							else
							{
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								context.SendAndClose("Error receiving fixture library file.", "text/plain");
							}
						}
					}
					catch (Exception ex)
					{
						context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
						context.SendAndClose("Error receiving fixture library file: " + ex.Message, "text/plain");
					}
					break;
				default:
					context.CloseWithHttpError(HttpStatusCode.NotFound, null);
					break;
			}
		}

		/// <summary>
		/// Receives a project file, writes it into a target folder and, when allowed, loads it. The
		/// returned text goes to the client, and statusCode carries the HTTP status the caller
		/// sets. statusCode starts at 500, so every early return reports an error unless it sets
		/// another code.
		/// </summary>
		internal static string HandleUploadedShow(HttpContext context, IPathHelper pathHelper,
			IBackupManager backupManager, ISynchronizationTarget synchronizationTarget,
			IShowFileManager showFileManager, bool isBackupFile, out int statusCode, out string fileName, ILog log = null)
		{
			statusCode = (int) HttpStatusCode.InternalServerError;
			fileName = null;
			try
			{

				using (MemoryStream showStream = new MemoryStream())
				{
					if (!context.ReceiveFile(showStream, Int64.MaxValue, out fileName))
						return "The project file could not be received from HttpContext.";

					// file name given by the client e.g. "showname.show"
					string showTargetFolderPath;
					string showFileName;

					// Project uploads, and backups on the core platform, go to the CurrentShow
					// folder under the client's file name, or "unknown" when none is given.
					if (!isBackupFile || backupManager.IsCorePlatform)
					{
						if (string.IsNullOrEmpty(fileName))
							fileName = "unknown";

						showTargetFolderPath = pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CurrentShow");
						showFileName = fileName;
					}
					else
					{
						// A backup on other platforms goes to the backup folder under a fixed name
						// plus the client's extension. For example, "Stage.show" becomes
						// BackupShowName + ".show".
						showTargetFolderPath = BackupManager.BuildBackupFolderPath(pathHelper, (backupManager.IsCorePlatform));
						string extension = Path.GetExtension(fileName);	// ".show"
						showFileName = BackupManager.BackupShowName + extension;
					}

					string combinedShowFilePath = Path.Combine(showTargetFolderPath, showFileName);
					// A name that climbs out of the target folder, such as "..\\x.show", is
					// rejected with 400 before anything is deleted or written.
					if (!IsInsideFolder(showTargetFolderPath, combinedShowFilePath))
					{
						statusCode = (int) HttpStatusCode.BadRequest;
						return "The project file name is invalid.";
					}

					bool showFolderExists = Directory.Exists(showTargetFolderPath);

					if (showFolderExists)
					{
						try
						{
							// delete files
							DirectoryInfo folderToClean = new DirectoryInfo(showTargetFolderPath);
							// Only the files directly in the folder are deleted, not subfolders. A
							// failure is logged, and writing the new file is still attempted.
							FileInfo[] files = folderToClean.GetFiles();
							foreach (FileInfo file in files)
							{
								if (log != null)
									log.Info($"Deleting file: {file.FullName}");
								file.Delete();
							}
						}
						catch (Exception ex)
						{
							if (log != null)
								log.Error($"Error while cleaning directory {showTargetFolderPath}. {ex.Message}");
						}
					}
					else
						Directory.CreateDirectory(showTargetFolderPath);

					// reset the stream position
					showStream.Seek(0, SeekOrigin.Begin);

					// save the complete file
					using (FileStream showFileStream = new FileStream(combinedShowFilePath, FileMode.Create, FileAccess.ReadWrite))
					{
						showStream.CopyTo(showFileStream);
						showFileStream.Close();
					}
					if (log != null)
					{
						log.Info($"Project File written to {combinedShowFilePath}");
					}

					statusCode = (int) HttpStatusCode.OK;
					string activityLogEntryText = "Project file stored for backup";

					// The file is loaded only when backups are disabled or this server is master.
					// Otherwise the reply is "Project file stored for backup" with status 200.
					bool enableLoadShow = (!backupManager.Enabled || backupManager.IsMaster);
					if (enableLoadShow)
					{
						// load the show if settings are master or backups are disabled
						var showResult = LoadShowResult.UpgradeFailed;
						showStream.Seek(0, SeekOrigin.Begin);

						synchronizationTarget.ExecuteSynchronized(() =>
						{
							showResult = showFileManager.LoadFromFile(combinedShowFilePath);
						});

						// Every result other than Success maps to status 500 with a message naming
						// the file. Both the response and the out statusCode are set.
						switch (showResult)
						{
							case LoadShowResult.Success:
								context.Response.StatusCode = (int) HttpStatusCode.OK;
								activityLogEntryText = "Project file " + fileName + " has been successfully loaded on this server.";
								break;
							case LoadShowResult.UpgradeFailed:
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								statusCode = (int) HttpStatusCode.InternalServerError;
								activityLogEntryText = "Failed to open the project file " + fileName +
								                       ". The content is invalid or incomplete. Additional information might be found in the log.";
								break;
							case LoadShowResult.CopyMediaFilesFailed:
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								statusCode = (int) HttpStatusCode.InternalServerError;
								activityLogEntryText = "Failed to import media from " + fileName +
								                       ". The videos are either too big or have different resolutions. More information can be found in the log.";
								break;
							case LoadShowResult.VersionMismatch:
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								statusCode = (int) HttpStatusCode.InternalServerError;
								activityLogEntryText = "Failed to open the project file " + fileName +
								                       ". Either the project was created with a newer version of Sympholight or it is too old to be upgraded.";
								break;
							case LoadShowResult.VersionUpgradeRefused:
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								statusCode = (int) HttpStatusCode.InternalServerError;
								activityLogEntryText = "Failed to open the project file " + fileName + ". The project version does not match and could not be upgraded.";
								break;
							case LoadShowResult.UserCancelled:
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								statusCode = (int) HttpStatusCode.InternalServerError;
								activityLogEntryText = "User canceled opening the project file " + fileName + ".";
								break;
							default:
								context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
								statusCode = (int) HttpStatusCode.InternalServerError;
								activityLogEntryText = "Failed to open the project file " + fileName +
								                       ". An unknown error has occurred. Additional information might be found in the log.";
								break;
						}
					}

					return activityLogEntryText;
				}
			}
			catch (Exception ex)
			{
				// Any exception ends here with the error message. statusCode keeps whatever value
				// was last assigned.
				return "Error while receiving project file: " + ex.Message;
			}
		}
		

		/// <summary>
		/// Compares full paths case-insensitively, with a trailing separator added to the folder.
		/// For example, folder "C:\lib" becomes "C:\lib\". Then "C:\lib\a.bin" passes, while
		/// "C:\lib\..\a.bin" resolves to "C:\a.bin" and fails. So does "C:\library\a.bin", because
		/// of the separator. An empty folder path means the current directory.
		/// </summary>
		private static bool IsInsideFolder(string folderPath, string filePath)
		{
			string folder = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
			if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
				folder += Path.DirectorySeparatorChar;
			return Path.GetFullPath(filePath).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Walks depth-first: the item is found or created first, then each child in order. It
		/// returns false as soon as any node cannot be matched or created, leaving the remaining
		/// siblings unmerged.
		/// </summary>
		private bool MergeToLibrary(IMediaLibraryItemInternal item)
		{
			IMediaLibraryItemInternal match = CreateOrFindMatchInLibrary(item);
			if (match == null)
			{
				return false;
			}

			if (item.Children == null)
			{
				return true;
			}

			for (int i = 0; i < (item.Children?.Count() ?? 0); i++)
			{
				if (!this.MergeToLibrary(item.Children.ElementAt(i)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Resolves the parent first by recursion, then searches that parent's children, or the
		/// library's top-level elements for a root. A match is first by Id, then by
		/// RepresentsSameNode. Only when both fail is a new node built.
		/// </summary>
		private IMediaLibraryItemInternal CreateOrFindMatchInLibrary(IMediaLibraryItemInternal item)
		{
			IMediaLibraryItemInternal parent = null;
			if (item.Parent != null)
			{
				parent = this.CreateOrFindMatchInLibrary(item.Parent);
			}

			IEnumerable<IMediaLibraryItemInternal> searchList;

			if (parent != null)
			{
				searchList = parent.Children;
			}
			else
			{
				searchList = _mediaManager.Library.Elements;
			}

			IMediaLibraryItemInternal match = searchList.FirstOrDefault(element => element.Id == item.Id);
			if (match != null)
			{
				return match;
			}

			foreach (var element in searchList)
			{
				if (element.RepresentsSameNode(item))
				{
					return element;
				}
			}

			// An item counts as pending when any expected file is missing under the library root.
			// The ".xml" check for video items is reached only when the item also casts to the
			// image interface.
			var imageItem = item as IMediaLibraryImageItemInternal;
			bool pendingItem = false;
			if (imageItem != null)
			{
				if (!File.Exists(Path.Combine(_mediaManager.LibraryRootPath, imageItem.ThumbnailPath)))
				{
					pendingItem = true;
				}
				if (!File.Exists(Path.Combine(_mediaManager.LibraryRootPath, imageItem.TranscodedFilePath)))
				{
					pendingItem = true;
				}

				if (item is IMediaLibraryVideoItemInternal && !File.Exists(Path.Combine(_mediaManager.LibraryRootPath, imageItem.TranscodedFilePath + ".xml")))
				{
					pendingItem = true;
				}
			}

			// New leaves get absolute thumbnail and transcoded paths under the library root. These
			// are the exact strings the MediaFile branch compares against.
			if (item.Category == MediaFileType.Video)
			{
				var videoItem = item as IMediaLibraryVideoItemInternal;
				if (videoItem != null)
				{
					match = new MediaLibraryVideoItem
						        {
							        ItemType = MediaTopologyType.LeafNode,
							        Category = videoItem.Category,
							        DisplayName = videoItem.DisplayName,
							        Id = videoItem.Id,
							        Children = new List<IMediaLibraryItemInternal>(),
							        Hash = videoItem.Hash,
							        Width = videoItem.Width,
							        Height = videoItem.Height,
							        OriginalFilePath = videoItem.OriginalFilePath,
							        ThumbnailPath = Path.Combine(_mediaManager.LibraryRootPath, videoItem.ThumbnailPath),
							        TranscodedFilePath = Path.Combine(_mediaManager.LibraryRootPath, videoItem.TranscodedFilePath),
									EncodedWidth = videoItem.EncodedWidth,
									EncodedHeight = videoItem.EncodedHeight,
									Framerate = videoItem.Framerate,
									Duration = videoItem.Duration,
						        };
				}
			}

			if (item.Category == MediaFileType.Image)
			{
				var imageLibraryItem = item as IMediaLibraryImageItemInternal;
				if (imageLibraryItem != null)
				{
					match = new MediaLibraryImageItem
						        {
							        ItemType = MediaTopologyType.LeafNode,
							        Category = imageLibraryItem.Category,
							        DisplayName = imageLibraryItem.DisplayName,
							        Id = imageLibraryItem.Id,
							        Children = new List<IMediaLibraryItemInternal>(),
							        Hash = imageLibraryItem.Hash,
							        Width = imageLibraryItem.Width,
							        Height = imageLibraryItem.Height,
							        OriginalFilePath = imageLibraryItem.OriginalFilePath,
							        ThumbnailPath = Path.Combine(_mediaManager.LibraryRootPath, imageLibraryItem.ThumbnailPath),
							        TranscodedFilePath = Path.Combine(_mediaManager.LibraryRootPath, imageLibraryItem.TranscodedFilePath),
						        };
				}
			}

			// A non-leaf item always becomes a plain MediaLibraryItem, replacing any leaf object
			// built above.
			if (item.ItemType != MediaTopologyType.LeafNode)
			{
				match = new MediaLibraryItem
					        {
						        ItemType = item.ItemType,
						        Category = item.Category,
						        DisplayName = item.DisplayName,
						        Id = item.Id,
						        Children = new List<IMediaLibraryItemInternal>()
					        };
			}

			if (match != null)
			{
				match.Parent = parent;

				// A pending node is returned but kept out of the library tree until its files
				// arrive. A non-pending node is attached at once under its resolved parent, or at
				// the top level.
				if (pendingItem)
				{
					_pendingItems.Add(match);
				}
				else
				{
					if (match.Parent != null)
					{
						match.Parent.AddChild(match);
					}
					else
					{
						_mediaManager.Library.AddElement(match);
					}
				}

				return match;
			}

			// Reached for a leaf whose category is neither video nor image, or whose object does
			// not cast to the matching interface. MergeToLibrary then stops.
			return null;
		}
	}
}
