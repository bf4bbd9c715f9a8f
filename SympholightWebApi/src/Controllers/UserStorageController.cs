using System.IO;
using System.Net;
using Torverex.Contracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using NSwag.Annotations;
using SympholightWebApi.Controllers.Utils;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// The user storage controller with the possibility to browse / delete / move / create folders (and their files) of folders located in the user storage. Use it to gain access to custom preset files.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class UserStorageController : ControllerBase
    {
        private readonly ISympholightConfiguration _configuration;
        private readonly IFileProvider _fileProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserStorageController"/> class.
        /// </summary>
        /// <param name="configuration">The current SympholightWebApi configuration.</param>
        public UserStorageController(ISympholightConfiguration configuration)
        {
            // Checked before reading UserStorageDirectory so a null configuration fails with
            // ArgumentNullException rather than a NullReferenceException.
            if (configuration == null)
            {
                throw new System.ArgumentNullException(nameof(configuration));
            }

            if (string.IsNullOrEmpty(configuration.UserStorageDirectory))
            {
                throw new System.ArgumentException("The user data directory path must not be null or empty.", nameof(configuration));
            }

            _configuration = configuration;
            // The provider is rooted at the storage directory, so every relative path handed to it
            // resolves inside that root; the Delete and Move paths combine strings themselves and
            // rely on ValidateRelativePath instead.
            _fileProvider = new PhysicalFileProvider(configuration.UserStorageDirectory);
        }

        /// <summary>
        /// Gets content of files and folders in the user storage sub directory specified by the "path" header field.
        /// </summary>
        /// <param name="path">The relative sub path of the user storage directory that should be browsed. Leave this header field empty to gain access to the whole content of the user storage directory.</param>
        /// <returns>An ActionResult containing the requested IDirectoryContents interface if the specified path points to an existing directory of if the header field was empty.</returns>
        /// <response code="200">Returned the directory contents of the specified path.</response>
        /// <response code="404">Returned if the specified path is not a relative sub path of the user storage directory.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IDirectoryContents))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the specified path is not a relative sub path of the user storage directory.")]
        public ActionResult<IDirectoryContents> GetDirectory([FromHeader] string path = "")
        {
            // A missing header binds to null; turning it into an empty string means the root is
            // listed and ValidateRelativePath never receives null, which it would dereference.
            path ??= string.Empty;

            // Rejects rooted paths and any "..", so neither the provider nor Path.Combine can be
            // steered outside the storage root.
            if (!FilePathHelper.ValidateRelativePath(path))
            {
                return new ApiBadRequest("The source must be a relative sub path of the user storage directory.");
            }

            return Ok(_fileProvider.GetDirectoryContents(path));
        }

        /// <summary>
        /// Deletes the file or directory at the specified path. In case of a directory this will delete all of its files and subdirectories.
        /// </summary>
        /// <param name="path">The relative Path to the item that should be deleted. Leave this header field empty to delete all files and sub directories of the user storage directory.</param>
        /// <returns>Ok if the item was successfully deleted.</returns>
        /// <response code="200">Returned the after the file or directory was successfully deleted.</response>
        /// <response code="400">Returned if the specified path contains ".." syntax, the specified path does not point to an existing file or directory or an unexpected error occurred.</response>
        [HttpPost("delete")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the specified path contains \"..\" syntax, the specified path does not point to an existing file or directory or an unexpected error occurred.")]
        public IActionResult Delete([FromHeader] string path = "")
        {
            path ??= string.Empty;

            if (!FilePathHelper.ValidateRelativePath(path))
            {
                return new ApiBadRequest("The source must be a relative sub path of the user storage directory.");
            }

            // Leading and trailing separators are stripped and backslashes become forward slashes,
            // see NormalizeRelativePath.
            path = NormalizeRelativePath(path);

            // Both lookups use this absolute path; directoryExists is tested first because a
            // directory path would also be handled wrongly as a file.
            var realPath = Path.Combine(_configuration.UserStorageDirectory, path);

            var directoryExists = Directory.Exists(realPath);
            var fileExists = System.IO.File.Exists(realPath);

            try
            {
                if (directoryExists)
                {
                    // An empty path means the storage root itself: only its children are removed
                    // so the configured directory, which the provider is rooted at, keeps
                    // existing.
                    if (string.IsNullOrEmpty(path))
                    {
                        var directoryContents = _fileProvider.GetDirectoryContents(path);
                        foreach (var fileInfo in directoryContents)
                        {
                            // Each entry is checked again on disk because another request may have
                            // removed it after the listing; a vanished entry is skipped instead of
                            // throwing.
                            if (fileInfo.IsDirectory && Directory.Exists(fileInfo.PhysicalPath))
                            {
                                Directory.Delete(fileInfo.PhysicalPath, true);
                            }
                            else
                            {
                                if (System.IO.File.Exists(fileInfo.PhysicalPath))
                                {
                                    System.IO.File.Delete(fileInfo.PhysicalPath);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Recursive delete removes all nested files and subdirectories in one
                        // call.
                        Directory.Delete(realPath, true);
                    }
                }
                else if (fileExists)
                {
                    var file = _fileProvider.GetFileInfo(path);
                    if (System.IO.File.Exists(file.PhysicalPath))
                    {
                        System.IO.File.Delete(file.PhysicalPath);
                    }
                }
                else
                {
                    // Neither a file nor a directory exists, so nothing is deleted and the caller
                    // gets 400 with the resolved path.
                    return new ApiBadRequest("No file or directory found for the specified path \"" + realPath + '\"');
                }
            }
            catch (IOException ex)
            {
                return new ApiBadRequest(ex.Message);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                return new ApiBadRequest(ex.Message);
            }

            return Ok();
        }

        /// <summary>
        /// Moves and / or renames a file or directory.
        /// </summary>
        /// <param name="sourceFileName">The relative path of the source file or directory that should be moved or renamed.</param>
        /// <param name="destinationFileName">The relative path of the destination where the file or directory should be moved or renamed.</param>
        /// <returns>Ok if the file or folder was successfully moved or renamed.</returns>
        /// <response code="200">Returned if the file or directory was successfully moved or renamed.</response>
        /// <response code="400">Returned if the specified path contains ".." syntax, the specified source path does not point to an existing file / directory, the destination path points to an already existing file / directory or an unexpected error occurred.</response>
        [HttpPost("move")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the specified path contains \"..\" syntax, the specified source path does not point to an existing file / directory, the destination path points to an already existing file / directory or an unexpected error occurred.")]
        public IActionResult Move([FromHeader] string sourceFileName, [FromHeader] string destinationFileName)
        {
            // Empty names are rejected before validation because an empty source or destination
            // would resolve to the storage root itself.
            if (string.IsNullOrEmpty(sourceFileName))
            {
                return new ApiBadRequest("The source file name must not be empty.");
            }

            if (string.IsNullOrEmpty(destinationFileName))
            {
                return new ApiBadRequest("The destination file name must not be empty.");
            }

            if (!FilePathHelper.ValidateRelativePath(sourceFileName))
            {
                return new ApiBadRequest("The source must be a relative sub path of the user storage directory.");
            }

            if (!FilePathHelper.ValidateRelativePath(destinationFileName))
            {
                return new ApiBadRequest("The destination must be a relative sub path of the user storage directory.");
            }

            // Same normalisation as in Delete, so Path.Combine keeps the result under the storage
            // directory.
            sourceFileName = NormalizeRelativePath(sourceFileName);
            var sourceRealPath = Path.Combine(_configuration.UserStorageDirectory, sourceFileName);
            // Read once and reused below to choose between Directory.Move and File.Move.
            var isDirectory = Directory.Exists(sourceRealPath);

            // A missing source returns 404, unlike the 400 that Delete returns for the same
            // condition.
            if (!System.IO.File.Exists(sourceRealPath) && !isDirectory)
            {
                return new ApiNotFound("No file or directory existing at the specified path.");
            }

            destinationFileName = NormalizeRelativePath(destinationFileName);
            var destinationRealPath = Path.Combine(_configuration.UserStorageDirectory, destinationFileName);

            // Existing destinations are refused up front so neither Move overwrites or merges; a
            // target created after this check still surfaces as an IOException below.
            if (System.IO.File.Exists(destinationRealPath) || Directory.Exists(destinationRealPath))
            {
                return new ApiBadRequest("The destination file/directory name already exists.");
            }

            try
            {
                if (isDirectory)
                {
                    Directory.Move(sourceRealPath, destinationRealPath);
                }
                else
                {
                    // Only the final segment is checked for invalid file-name characters, because
                    // the separators allowed in the rest of the path are themselves in that set.
                    if (Path.GetFileName(destinationRealPath).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        return new ApiBadRequest("Invalid characters in destination file name.");
                    }

                    System.IO.File.Move(sourceRealPath, destinationRealPath);
                }
            }
            catch (System.ArgumentException ex)
            {
                return new ApiBadRequest(ex.Message);
            }
            catch (IOException ex)
            {
                return new ApiBadRequest(ex.Message);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                return new ApiBadRequest(ex.Message);
            }

            return Ok();
        }

        /// <summary>
        /// Creates a new directory at the specified path.
        /// </summary>
        /// <param name="path">The relative path of the directory that should be created.</param>
        /// <returns>Ok if the directory was successfully created.</returns>
        /// <response code="200">Returned if the directory was successfully created.</response>
        /// <response code="400">Returned if the specified path contains ".." syntax, the specified path points to an existing directory or an unexpected error occurred.</response>
        [HttpPost("directory/create")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the specified path contains \"..\" syntax, the specified path points to an existing directory or an unexpected error occurred.")]
        public IActionResult CreateDirectory([FromHeader]string path = "")
        {
            // Unlike Get and Delete, an empty path is an error here since the root always exists.
            if (string.IsNullOrEmpty(path))
            {
                return new ApiBadRequest("No path set.");
            }

            if (!FilePathHelper.ValidateRelativePath(path))
            {
                return new ApiBadRequest("The path must be a relative sub path of the user storage directory.");
            }

            path = NormalizeRelativePath(path);
            var realPath = Path.Combine(_configuration.UserStorageDirectory, path);

            try
            {
                var exists = Directory.Exists(realPath);

                // An existing directory counts as success, so repeated calls are idempotent; the
                // 400 for existing directories listed in the doc comment is never returned.
                if (exists)
                {
                    return Ok();
                }

                // Creates any missing intermediate directories too, e.g. "a/b/c" when only "a"
                // exists.
                Directory.CreateDirectory(realPath);
                return Ok();
            }
            catch (System.ArgumentException ex)
            {
                return new ApiBadRequest(ex.Message);
            }
            catch (IOException ex)
            {
                return new ApiBadRequest(ex.Message);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                return new ApiBadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Leading separators are stripped because Path.Combine discards its first argument when
        /// the second is rooted, e.g. "/a" would otherwise resolve to "/a" instead of
        /// "&lt;storage&gt;/a". Trailing separators are stripped so an empty result reliably means
        /// the root. Backslashes become forward slashes first, the form the file provider accepts
        /// on every platform.
        /// </summary>
        private static string NormalizeRelativePath(string path)
        {
            return path.Replace('\\', Path.AltDirectorySeparatorChar).TrimStart(Path.AltDirectorySeparatorChar).TrimEnd(Path.AltDirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
        }
    }
}
