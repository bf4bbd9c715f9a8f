/*
 * Serves the maintenance page: on POST it either receives an uploaded update file into the
 * platform's web-update directory or runs the command named by the taskId form field, then renders
 * one panel per capability the platform reports. Restart, shutdown, update and factory reset are
 * not run here; each is wrapped in a delayed action and attached to its panel's result. Uploads go
 * through HandleUpdateFile, which writes either a single file or a container that
 * WriteNextContainerChunk splits into several files. GetTargetPath keeps every written path inside
 * the target directory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using Torverex.Contracts.Internal;
using HttpMultipartParser;
using SympholightCore.Http.Core;
using SympholightCore.Http.FileSystemHandler;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	internal sealed class MaintenanceModule : IWebUiModule
	{
		private const string UpdateDescriptionGeneric = "This command triggers a Sympholight update.";

		private readonly IPlatformFeatures _platformFeatures;
		private readonly FileSystemHandler.FileSystemHandler _logDirectoryHandler;

		public MaintenanceModule(IPlatformFeatures platformFeatures, FileSystemHandler.FileSystemHandler logDirectoryHandler)
		{
			_platformFeatures = platformFeatures;
			_logDirectoryHandler = logDirectoryHandler;

			Title = "Maintenance";
			Uri = "maintenance";
		}
		public string Title { get; }
		public string Uri { get; }
		public bool RequiresSharedPostInput => true;


		public IWebUiModuleResult[] Handle(
			HttpContext context,
			MenuEntry callingMenu,
			string shortUri,
			bool usesAuthentication,
			NameValueCollection postInput)
		{
			// There are two upload endpoints: fileHandler answers with the normal page, while
			// jsonFileHandler writes a JSON-templated reply and ends the request itself.
			var isOptaWebUpdateUrl = shortUri == "/update/fileHandler.html";
			var isOptaJsonFileHandlerUrl = shortUri == "/update/jsonFileHandler.html";

			// Each command has an error/message pair that is passed to its panel; when both stay
			// null, the panel shows no status.
			string restartResultError = null;
			string restartResultMessage = null;

			string poweroffResultError = null;
			string poweroffResultMessage = null;

			string updateResultError = null;
			string updateResultMessage = null;

			string factoryResetResultError = null;
			string factoryResetResultMessage = null;

			string networkDumpResultError = null;
			string networkDumpResultMessage = null;

			string downloadLogsResultMessage = null;

			// These actions are attached to the returned results instead of being run here, and
			// each waits one second before acting.
			Action sideEffectRestart = null;
			Action sideEffectPowerOff = null;
			Action sideEffectUpdate = null;
			Action sideEffectFactoryReset = null;

			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				if (isOptaWebUpdateUrl || isOptaJsonFileHandlerUrl)
				{
					// Collects every file name written for this upload, so that all of them can be
					// removed if the upload fails.
					var fileNames = new List<string>();

					var result = HandleUpdateFile(context, _platformFeatures.WebUpdateTargetPath, fileNames, out var statusCode, out var mainFileName);
					var success = statusCode.Equals(200);

					if (success)
					{
						updateResultMessage = result;
						sideEffectUpdate = () =>
						{
							Thread.Sleep(1000);
							_platformFeatures.Restart();
						};
					}
					else
					{
						updateResultError = result;
					}

					// For the JSON endpoint, the reply is sent and the response closed here, the
					// platform is restarted, and AlreadyHandledResult is returned instead of the
					// page panels.
					if (isOptaJsonFileHandlerUrl)
					{
						string jsonResult;

						if (success)
						{
							jsonResult = new JsonFileUploadSuccessTemplate(mainFileName, updateResultMessage)
								.TransformText();
						}
						else
						{
							jsonResult = new JsonFileUploadErrorTemplate(mainFileName, updateResultError)
								.TransformText();
						}

						context.SendAndClose(jsonResult, "text/html");

						//Give it a chance to actually arrive...
						Thread.Sleep(500);
						_platformFeatures.Restart();
						return AdministrativeWebUi.AlreadyHandledResult;
					}
				}

				// This runs for every POST, including a fileHandler upload; a missing or unknown
				// taskId matches no case, so the page is only rendered.
				var command = postInput["taskId"];

				switch (command)
				{
					case "restart":
						if (_platformFeatures.CanRestart)
						{
							restartResultMessage = "The system is being restarted.";
							sideEffectRestart = () =>
							{
								Thread.Sleep(1000);
								_platformFeatures.Restart();
							};
						}
						else
						{
							restartResultError = "Sympholight is unable to restart this system.";
						}
						break;

					case "poweroff":
						if (_platformFeatures.CanPowerOff)
						{
							poweroffResultMessage = "The system is being shut down.";
							sideEffectPowerOff = () =>
							{
								Thread.Sleep(1000);
								_platformFeatures.PowerOff();
							};
						}
						else
						{
							poweroffResultError = "Sympholight is unable to shut down this system.";
						}
						break;

					case "update":
						if (_platformFeatures.CanTriggerUpdate)
						{
							// CheckForUpdate gates the action: when it returns false, only "No
							// update available." is shown and no action is attached.
							if (_platformFeatures.CheckForUpdate())
							{
								updateResultMessage = "The system update has been triggered.";
								sideEffectUpdate = () =>
								{
									Thread.Sleep(1000);
									_platformFeatures.TriggerUpdate();
								};
							}
							else
							{
								updateResultMessage = "No update available.";
							}
						}
						else
						{
							updateResultError = "Sympholight is unable to update this system.";
						}
						break;

					case "capture":
						if (_platformFeatures.CanCaptureNetworkPackets)
						{
							// The sub-command comes from the capture field; unlike the other
							// commands, it acts immediately and attaches no action.
							switch (postInput["capture"])
							{
								case "captureStart":
									networkDumpResultMessage = "Packet Capture has been started.";
									_platformFeatures.StartNetworkPacketCapture(null);
									break;

								case "captureStop":
									networkDumpResultMessage = "Stopping all packet captures has been triggered.";
									_platformFeatures.StopAllNetworkPacketCaptures();
									break;

								default:
									networkDumpResultError = "Invalid command.";
									break;
							}
						}
						else
						{
							networkDumpResultError = "Capturing network packets is not supported on this platform.";
						}
						break;

					case "resetToDefaults":
						if (_platformFeatures.CanReset)
						{
							factoryResetResultMessage = "All settings have been reset to their defaults.";
							sideEffectFactoryReset = () =>
							{
								Thread.Sleep(1000);
								_platformFeatures.Reset();
							};
						}
						else
						{
							factoryResetResultError = "Sympholight is unable to reset itself to defaults.";
						}
						break;

					case "downloadLogs":
						downloadLogsResultMessage = "Log files downloading";
						// The zip is written through the request context, and the page results are
						// still built afterwards.
						_logDirectoryHandler.SaveLogsToZip(context);
						break;

					case "showLogFiles":
						// Answers with a 302 redirect to the log listing and closes the response;
						// result building still continues below.
						context.Response.RedirectLocation = "/logs/";
						context.Response.StatusCode = 302;
						context.Response.Close();
						break;
				}
			}

			// Panels are added in a fixed order: restart, shut down, update, factory reset, packet
			// capture, then the two log panels. The log panels are always present; every other
			// panel appears only when its Can... flag is true.
			var results = new List<IWebUiModuleResult>();

			if (_platformFeatures.CanRestart)
			{
				var t = "This command immediately restarts the device (on Windows, only Sympholight is restarted). " +
						 "The settings are preserved and all files are saved to persistent storage safely. " +
						 "If enabled, the project is loaded after restart.";

				var res = new MaintenanceModuleTemplate("restart", "Restart the device", t, restartResultError, restartResultMessage);
				res.PushIndent("\t\t");

				results.Add(new WebUiInlineResult("Restart", res.TransformText(), HttpStatusCode.OK, sideEffectRestart));
			}

			if (_platformFeatures.CanPowerOff)
			{
				var t = "This command immediately initiates a shutdown of the device. " +
						 "The settings are preserved and all files are saved to persistent storage safely. " +
						 "<b>Note: you will need physical access to the device or its power supply to turn it back on again.</b>";

				var res = new MaintenanceModuleTemplate("poweroff", "Shut down the device", t, poweroffResultError, poweroffResultMessage);
				res.PushIndent("\t\t");

				results.Add(new WebUiInlineResult("Shut down", res.TransformText(), HttpStatusCode.OK, sideEffectPowerOff));
			}

			// The web-update panel takes precedence over the generic one. Whichever panel is shown
			// receives the same update status and action, whether these came from an upload or
			// from the update command.
			if (_platformFeatures.CanTriggerWebUpdate)
			{
				var res = new OtaUpdateModuleTemplate(updateResultError, updateResultMessage);
				res.PushIndent("\t\t");

				results.Add(new WebUiInlineResult("Sympl Core S Device Update", res.TransformText(), HttpStatusCode.OK, sideEffectUpdate));
			}
			else if (_platformFeatures.CanTriggerUpdate)
			{
				var t = UpdateDescriptionGeneric;
				var res = new MaintenanceModuleTemplate("update", "Start update", t, updateResultError, updateResultMessage);
				res.PushIndent("\t\t");

				results.Add(new WebUiInlineResult("Software Update", res.TransformText(), HttpStatusCode.OK, sideEffectUpdate));
			}

			if (_platformFeatures.CanReset)
			{
				var t = "This command resets all settings to their factory defaults. The controller is restarted afterwards." +
						 "<br><br>Note: This includes network and web server settings.";

				var res = new MaintenanceModuleTemplate("resetToDefaults", "Reset to factory defaults", t, factoryResetResultError, factoryResetResultMessage);
				res.PushIndent("\t\t");

				results.Add(new WebUiInlineResult("Reset to factory defaults", res.TransformText(), HttpStatusCode.OK, sideEffectFactoryReset));
			}

			if (_platformFeatures.CanCaptureNetworkPackets)
			{
				var res = new NetworkDumpModuleTemplate(networkDumpResultError, networkDumpResultMessage);
				res.PushIndent("\t\t");

				results.Add(new WebUiInlineResult("Capture Network Packets", res.TransformText(), HttpStatusCode.OK));
			}

			// Logs
			var downloadTemplate = new MaintenanceModuleTemplate("downloadLogs", "Download log files", "Download all logs as a .zip file.", null, downloadLogsResultMessage);
			downloadTemplate.PushIndent("\t\t");
			results.Add(new WebUiInlineResult("Download log files", downloadTemplate.TransformText(), HttpStatusCode.OK));

			var showTemplate = new MaintenanceModuleTemplate("showLogFiles", "Show all log files", "Open the log file listing.", null, null);
			showTemplate.PushIndent("\t\t");
			results.Add(new WebUiInlineResult("Show log files", showTemplate.TransformText(), HttpStatusCode.OK));

			return results.ToArray();
		}

		/// <summary>
		/// Parses the multipart body through callbacks: FileHandler stages incoming bytes and
		/// flushes them in blocks of at most 1 MiB, and StreamClosedHandler flushes the remainder.
		/// The first file name decides the mode. A .scfs extension (any case) makes the upload a
		/// container for WriteNextContainerChunk; any other extension writes one file under its own
		/// name. On success the status is 200; otherwise it stays 500 and the returned text is the
		/// error.
		/// </summary>
		private static string HandleUpdateFile(HttpContext context, string targetDirectory, List<string> fileNames, out int statusCode, out string mainFileName)
		{
			statusCode = 500;
			mainFileName = null;

			var parser = new StreamingMultipartFormDataParser(context.Request.InputStream, System.Text.Encoding.UTF8);

			string mainFileNameLocal = null;
			var fileReceived = false;

			long tempBufferLength = 0;

			if (!Directory.Exists(targetDirectory))
			{
				try
				{
					Directory.CreateDirectory(targetDirectory);
				}
				catch (Exception ex)
				{
					return ex.Message;
				}
			}

			var ms = new MemoryStream(1024 * 1024);
			string errorMessage = null;
			ContainerFsState containerFsState = null;
			// Stays null until the first chunk arrives, so the mode is fixed once per request from
			// the first file name seen.
			bool? isSingleFile = null;
			FileStream targetFileStream = null;

			parser.FileHandler += (name, fileNameReceived, type, disposition, buffer, bytes) =>
			{
				// Assigned before the error check, so mainFileName reports the last file name the
				// parser delivered, even after a failure.
				mainFileNameLocal = fileNameReceived;

				// After any error, further chunks are dropped while the parser reads on to the end
				// of the stream.
				if (errorMessage != null)
				{
					return;
				}

				if (isSingleFile == null)
				{
					isSingleFile = Path.GetExtension(fileNameReceived).ToLowerInvariant() != ".scfs";

					if (isSingleFile.Value)
					{
						var targetPath = GetTargetPath(targetDirectory, fileNameReceived);

						// A name that resolves outside the target directory, such as "../x", is
						// rejected before any file is created.
						if (targetPath == null)
						{
							errorMessage = "The given file is not a valid update file";
							return;
						}

						fileNames.Add(fileNameReceived);
						targetFileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write);
					}
					else
					{
						containerFsState = new ContainerFsState
						{
							TargetDirectory = targetDirectory
						};
					}
				}

				// Flushes before the new chunk would overflow the stage. With 900 KiB staged and a
				// 200 KiB chunk arriving, 1100 KiB exceeds 1024 KiB, so the 900 KiB are written
				// out and the new chunk starts an empty buffer.
				if (tempBufferLength + bytes > 1024 * 1024)
				{
					ms.Position = 0;

					if (targetFileStream != null)
					{
						try { ms.CopyTo(targetFileStream); }
						catch (Exception ex) { errorMessage = ex.Message; }
					}
					else if (containerFsState != null)
					{
						errorMessage = WriteNextContainerChunk(containerFsState, ms, fileNames);
					}

					ms.Position = 0;
					ms.SetLength(0);
					tempBufferLength = 0;
				}

				tempBufferLength += bytes;
				ms.Write(buffer, 0, bytes);
			};

			parser.StreamClosedHandler += () =>
			{
				if (errorMessage != null)
				{
					return;
				}

				ms.Position = 0;

				if (targetFileStream != null)
				{
					try { ms.CopyTo(targetFileStream); }
					catch (Exception ex) { errorMessage = ex.Message; }

					targetFileStream.Dispose();
					targetFileStream = null;
					fileReceived = true;
				}
				else if (containerFsState != null)
				{
					errorMessage = WriteNextContainerChunk(containerFsState, ms, fileNames);
					// A container counts as complete only when its directory was read and every
					// listed file reached its declared length; leftover entries make the upload
					// report as incomplete.
					fileReceived = containerFsState.DirectoryBlockReceived && containerFsState.RemainingFiles.Count == 0;
					if (containerFsState.CurrentStream != null)
					{
						containerFsState.CurrentStream.Dispose();
						containerFsState.CurrentStream = null;
					}
				}

			};

			parser.Run();
			ms.Close();

			mainFileName = mainFileNameLocal;

			if (!fileReceived && errorMessage == null)
			{
				return "The upload was incomplete.";
			}

			if(errorMessage == null)
			{
				statusCode = 200;
				return "The update file was successfully transferred to the device. The device will now restart, validate the file and perform the update.";
			}
			else
			{
				//エラーがでたので、ディレクトリ内にあるファイルを削除する
				//すでに書き込まれていたらバリデーションに失敗する可能性がある
				foreach (var f in fileNames)
				{
					// Each recorded name is resolved again before deleting it, and a failure on
					// one file does not stop the others.
					try
					{
						var targetPath = GetTargetPath(targetDirectory, f);

						if (targetPath != null)
						{
							File.Delete(targetPath);
						}
					}
					catch (Exception)
					{
					}
				}
			}

			return errorMessage;
		}

		/// <summary>
		/// Consumes one staged block of a container and returns null or an error message, keeping
		/// its progress between calls in containerFsState. The container begins with an 8-byte
		/// header: a 32-bit signature compared to a fixed value, then a 32-bit file count from 0 to
		/// 256. Next comes one 128-byte entry per file, holding a NUL-padded UTF-8 name in bytes
		/// 0–119 and a 64-bit length at byte 120. The file contents follow back to back in entry
		/// order. The header and all entries must lie in the first block; a short read there is
		/// reported as an incomplete upload. Any exception is returned as its message.
		/// </summary>
		private static string WriteNextContainerChunk(ContainerFsState containerFsState, Stream source, List<string> fileNames)
		{
			try
			{
				if (!containerFsState.DirectoryBlockReceived)
				{
					var buffer = new byte[128];
					var read = source.Read(buffer, 0, 8);
					var numFiles = BitConverter.ToInt32(buffer, 4);

					if (read != 8 || BitConverter.ToUInt32(buffer, 0) != 692413076 || numFiles < 0 || numFiles > 256)
					{
						return "The given file is not a valid update file";
					}

					for (var i = 0; i < numFiles; i++)
					{
						read = source.Read(buffer, 0, buffer.Length);

						if (read != buffer.Length)
						{
							return "The upload was incomplete.";
						}

						// Trailing NULs are stripped: a name such as "a.bin" fills bytes 0–4, and
						// the rest of the 120 bytes is padding.
						var fileName = System.Text.Encoding.UTF8.GetString(buffer, 0, 120).TrimEnd('\0');
						var length = BitConverter.ToInt64(buffer, 120);

						// Every listed name must resolve inside the target directory; one bad
						// entry rejects the whole container before any file is opened.
						if (GetTargetPath(containerFsState.TargetDirectory, fileName) == null)
						{
							return "The given file is not a valid update file";
						}

						containerFsState.RemainingFiles.Enqueue(new Tuple<string, long>(fileName, length));
						fileNames.Add(fileName);
					}

					containerFsState.DirectoryBlockReceived = true;

					return WriteNextContainerChunk(containerFsState, source, fileNames);
				}

				if (containerFsState.RemainingFiles.Count == 0)
				{
					// Nothing to do.
					return null;
				}

				if (containerFsState.CurrentStream == null)
				{
					var targetPath = GetTargetPath(containerFsState.TargetDirectory, containerFsState.RemainingFiles.Peek().Item1);

					if (targetPath == null)
					{
						return "The given file is not a valid update file";
					}

					containerFsState.CurrentStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write);
					containerFsState.CurrentFileOffset = 0;
				}

				var currentTargetSize = containerFsState.RemainingFiles.Peek().Item2;
				var availableLength = source.Length - source.Position;

				// When the rest of the block fits into the current file, it is copied whole. For
				// example, a 10-byte file at offset 6 takes all of a 3-byte block and stays open
				// at offset 9, or is closed and dequeued when the block is exactly 4 bytes.
				if (containerFsState.CurrentFileOffset + availableLength <= currentTargetSize)
				{
					// Copy everything
					source.CopyTo(containerFsState.CurrentStream);
					containerFsState.CurrentFileOffset += availableLength;

					if(containerFsState.CurrentFileOffset == currentTargetSize)
					{
						// Advance
						containerFsState.CurrentStream.Dispose();
						containerFsState.CurrentStream = null;
						containerFsState.RemainingFiles.Dequeue();
					}
				}
				else
				{
					// Copy as much as we can, then advance
					var buffer = new byte[currentTargetSize - containerFsState.CurrentFileOffset];
					source.Read(buffer, 0, buffer.Length);
					containerFsState.CurrentStream.Write(buffer, 0, buffer.Length);
					containerFsState.CurrentFileOffset = currentTargetSize;
					containerFsState.CurrentStream.Dispose();
					containerFsState.CurrentStream = null;
					containerFsState.RemainingFiles.Dequeue();

					// And get on with the next file!
					return WriteNextContainerChunk(containerFsState, source, fileNames);
				}

				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Resolves fileName against targetDirectory, using the current directory when that is null
		/// or empty. It returns the full path only if it lies strictly inside the directory, and
		/// null otherwise or on any path exception. The prefix always ends with a separator, so
		/// with base "/data/upd" the path "/data/update/x" is rejected, and so is "." because it
		/// resolves to the directory itself.
		/// </summary>
		private static string GetTargetPath(string targetDirectory, string fileName)
		{
			try
			{
				var basePath = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
				var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
					? basePath
					: basePath + Path.DirectorySeparatorChar;
				var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));

				return fullPath.StartsWith(prefix, StringComparison.Ordinal) ? fullPath : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private class ContainerFsState
		{
			public string TargetDirectory;
			public bool DirectoryBlockReceived;
			public readonly Queue<Tuple<string, long>> RemainingFiles = new Queue<Tuple<string, long>>();
			public long CurrentFileOffset;
			public FileStream CurrentStream;
		}
	}
}
