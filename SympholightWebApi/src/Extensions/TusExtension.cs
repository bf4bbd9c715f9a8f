/*
 * Sets up the tus resumable upload protocol at "/files", staging upload data on disk in a
 * "tusupload" folder under user storage. Every request needs an authenticated user, and a
 * non-partial upload must carry filename metadata. When an upload completes, its staged file is
 * moved into user storage under the bare file name, replacing any existing file, and the staged
 * tus data is then deleted. Uploads expire five minutes after creation.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

using tusdotnet;
using tusdotnet.Interfaces;
using tusdotnet.Models;
using tusdotnet.Models.Concatenation;
using tusdotnet.Models.Configuration;
using tusdotnet.Models.Expiration;
using tusdotnet.Stores;

using Torverex.Contracts.UserAccess;

namespace SympholightWebApi.Extensions
{
    internal static class TusExtension
    {
        private const bool EnableAuthorize = true;

        public static IApplicationBuilder UseTus(this IApplicationBuilder app)
        {
            // The storage path is resolved once at startup. If IUserStorage is not registered,
            // GetService returns null and this line throws.
            var userStorageDirectory = app.ApplicationServices.GetService<IUserStorage>().GetPath(UserLocation.UserStorage);

            var tusDirectory = Path.Combine(userStorageDirectory, "tusupload");
            // The staging folder is created up front so the disk store has a folder to write into.
            if (!Directory.Exists(tusDirectory))
            {
                Directory.CreateDirectory(tusDirectory);
            }

            // tusdotnet calls this factory per request. Each call builds a fresh configuration
            // that captures the same two directories.
            app.UseTus(context =>
            {
                return new DefaultTusConfiguration
                {
                    Store = new TusDiskStore(tusDirectory),
                    UrlPath = "/files",
                    Events = new Events
                    {
                        OnAuthorizeAsync = ctx =>
                        {
                            // Unauthenticated callers receive 401 for every intent before the
                            // switch below is reached.
                            if (!ctx.HttpContext.User.Identity.IsAuthenticated)
                            {
                                ctx.FailRequest(HttpStatusCode.Unauthorized);
                                return Task.CompletedTask;
                            }

                            // Every case only breaks, so authentication is the sole check made
                            // here.
                            switch (ctx.Intent)
                            {
                                case IntentType.CreateFile:
                                    // Part of the validation is done in BeforeCreateAsync
                                    break;
                                case IntentType.ConcatenateFiles:
                                    break;
                                case IntentType.WriteFile:
                                    break;
                                case IntentType.DeleteFile:
                                    break;
                                case IntentType.GetFileInfo:
                                    break;
                                case IntentType.GetOptions:
                                    break;
                            }

                            return Task.CompletedTask;
                        },
                        OnBeforeCreateAsync = ctx =>
                        {
                            // Partial files are not complete so we do not need to validate
                            // the metadata in them
                            if (!(ctx.FileConcatenation is FileConcatPartial))
                            {
                                // ContainsKey catches a missing key, and HasEmptyValue catches a
                                // key that is present but has an empty value.
                                if (!ctx.Metadata.ContainsKey("filename") ||
                                    ctx.Metadata["filename"].HasEmptyValue)
                                {
                                    // FailRequest rejects the creation and sends this message to
                                    // the client.
                                    ctx.FailRequest("filename metadata must be specified.");
                                }

                            }

                            return Task.CompletedTask;
                        },
                        OnFileCompleteAsync = async ctx =>
                        {
                            // The logger is resolved on each completion, falling back to a log4net
                            // logger for this type when none is registered.
                            var logger = app.ApplicationServices.GetService<ILog>() ?? LogManager.GetLogger(typeof(TusExtension));
                            logger.Debug($"Created file {ctx.FileId} using {ctx.Store.GetType().FullName}");

                            // The move and cleanup happen only for readable stores, which
                            // TusDiskStore is.
                            if (ctx.Store is ITusReadableStore readableStore)
                            {
                                var file = await readableStore.GetFileAsync(ctx.FileId, CancellationToken.None);

                                var metadata = await file.GetMetadataAsync(CancellationToken.None);
                                // Indexing "filename" without a check relies on
                                // OnBeforeCreateAsync having rejected any non-partial upload
                                // without it.
                                var filename = Encoding.UTF8.GetString(metadata["filename"].GetBytes());
                                logger.Info($"File successfully received: {filename}");

                                // Move the file to its final destination.
                                try
                                {
                                    // The disk store keeps each upload in a file named by its file
                                    // id inside the staging folder.
                                    var sourceFilePath = Path.Combine(tusDirectory, file.Id);
                                    // Path.GetFileName drops any directory part, so "a/b/show.mp4"
                                    // lands directly in user storage as "show.mp4".
                                    var destinationFilePath = Path.Combine(userStorageDirectory, Path.GetFileName(filename));

                                // File.Move throws when the destination exists, so an existing
                                // file with the same name is deleted first and thereby
                                // overwritten.
                                if (File.Exists(destinationFilePath))
                                {
                                    File.Delete(destinationFilePath);
                                }

                                File.Move(sourceFilePath, destinationFilePath);
                                }
                                catch (IOException)
                                {
                                    // Only IOException is logged before being rethrown; other
                                    // exceptions propagate without this message.
                                    logger.Error($"Unable to move {filename} to the user storage directory.");
                                    throw;
                                }

                                // Only discards the staged data once the move succeeded, so a
                                // failed upload's data is kept until it expires.
                                if (ctx.Store is ITusTerminationStore terminationStore)
                                {
                                    await terminationStore.DeleteFileAsync(file.Id, CancellationToken.None);
                                }
                            }
                        },
                    },
                    // set the file upload expiration
                    Expiration = new AbsoluteExpiration(TimeSpan.FromMinutes(5))
                };
            });

            return app;
        }
    }
}
