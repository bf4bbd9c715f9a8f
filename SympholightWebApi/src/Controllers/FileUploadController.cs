/*
 * Receives a multipart upload and splits the client-supplied name into a directory prefix and a
 * leaf name. It writes the content under the chosen user storage location and answers with the
 * stored name, byte size and SHA-256 hash. UploadFile checks the prefix with FilePathHelper before
 * anything is written, then calls WriteFile. Only after a successful write does it read the file
 * back through FileInfo and ComputeHash, so the reported size and hash describe the file on disk
 * rather than the incoming stream.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Contracts.UserAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Controllers.Utils;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;

namespace SympholightWebApi.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class FileUploadController : ControllerBase
    {
        /// <summary>
        /// Shared by RequestFormLimits and RequestSizeLimit below, so the multipart body and the
        /// whole request have the same cap: 4 * 1024 * 1024 * 1024 = 4,294,967,296 bytes.
        /// </summary>
        private const long MaximumUploadSize = 4L*1024*1024*1024; // 4 GiB
        private readonly IUserStorage _userStorage;

        public FileUploadController(IUserStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }
            _userStorage = storage;
        }
        
        /// <summary>
        /// Uploads a file.
        /// </summary>
        /// <param name="file">The file as multipart form upload.</param>
        /// <param name="userLocation">The user location.</param>
        /// <returns>A response containing the file name stored and the SHA-256 hash of the written file.</returns>
        [HttpPost("formupload", Name = "formupload")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileUploadResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse))]
        [RequestFormLimits(MultipartBodyLengthLimit = MaximumUploadSize)]
        [RequestSizeLimit(MaximumUploadSize)]
        public async Task<ActionResult<FileUploadResponse>> UploadFile(IFormFile file, UserLocation userLocation)
        {
            if (file == null)
            {
                return new ApiBadRequest("Please provide a valid file under the form data with the key 'file'.");
            }
            
            var fileName = Path.GetFileName(file.FileName);
            // The leaf name is always the trailing part, so the prefix ends where it begins.
            var startIndex = (file.FileName?.Length ?? 0) - (fileName?.Length ?? 0);
            // For "docs/a/report.pdf" the leaf is "report.pdf" (10 chars), startIndex is 17 - 10 =
            // 7 and the prefix is "docs/a/"; a bare name gives an empty prefix.
            var relativePath = file.FileName?.Substring(0, startIndex) ?? "";

            if (!FilePathHelper.ValidateRelativePath(relativePath))
            {
                return new ApiBadRequest("Path contains invalid characters.");
            }

            var destinationFile = Path.Combine(_userStorage.GetPath(userLocation), relativePath, fileName);
            // WriteFile yields false only when an IOException is thrown; any other exception
            // propagates out of this action.
            var ok = await WriteFile(file, destinationFile);                     
            if (!ok)
            {
                return new ApiBadRequest("Unable to write file to the content directory.");
            }

            var hash = ComputeHash(destinationFile);
            var fileSize = new FileInfo(destinationFile).Length;
            return Ok(new FileUploadResponse(file.FileName, fileSize, hash));
        }

        private static string ComputeHash(string inputFile)
        {
            using (var stream = System.IO.File.OpenRead(inputFile))
            using (var sha256 = SHA256.Create())
            {
                // The 32-byte digest becomes 64 uppercase hex characters once BitConverter's
                // dashes are stripped.
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
        
        private static async Task<bool> WriteFile(IFormFile file, string destinationFile)
        {
            var fileSaved = false;
            try
            {
                if (destinationFile != null)
                {
                    var directoryName = Path.GetDirectoryName(destinationFile);
                    if (directoryName != null)
                    {
                        Directory.CreateDirectory(directoryName);
                        // FileMode.Create truncates and overwrites an existing file with the same
                        // path.
                        using (var stream = new FileStream(destinationFile, FileMode.Create))
                        {
                            await file.CopyToAsync(stream, CancellationToken.None);
                        }
                    }
                }

                // Also set when destinationFile or its directory name is null, in which case
                // nothing is copied.
                fileSaved = true;
            }
            catch (IOException)
            {
            }
            return fileSaved;
        }
    }
}
