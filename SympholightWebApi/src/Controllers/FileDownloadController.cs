using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Controllers.Utils;
using SympholightWebApi.Entities;
using SympholightWebApi.Properties;
using SympholightWebApi.ResponseCodes;

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Controller for download jobs into user storage, plus a raw read of stored files; every
    /// action needs an authenticated caller.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class FileDownloadController : ControllerBase
    {
        private readonly IUserJobs _userJobs;
        private readonly IUserJobFactory _userJobFactory;
        private readonly IUserStorage _storage;

        public FileDownloadController(IUserJobs userJobs, IUserJobFactory userJobFactory, IUserStorage storage)
        {
            _userJobs = userJobs ?? throw new ArgumentNullException(nameof(userJobs));
            _userJobFactory = userJobFactory ?? throw new ArgumentNullException(nameof(userJobFactory));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        /// <summary>
        /// Gets a list of all file download jobs.
        /// </summary>
        /// <returns>A list of <see cref="FileDownloadJob"/>s.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileDownloadJob[]))]
        public ActionResult<FileDownloadJob[]> GetAll()
        {
            return Ok(_userJobs.GetJobStatus()
                .Where(job => job.Type == UserJobTypeInternal.FileDownload)
                .Select(jobStatus => new FileDownloadJob(jobStatus))
                .ToArray());
        }

        /// <summary>
        /// Gets the status of a file download job.
        /// </summary>
        /// <param name="jobid">The job id.</param>
        /// <returns>The <see cref="FileDownloadJob">current status of the job.</see></returns>
        [HttpGet("{jobid}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileDownloadJob))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if no file download job with the specified jobId can be found.")]
        public ActionResult<FileDownloadJob> Get(int jobid)
        {
            // A job id that exists but belongs to another job type is reported exactly like an
            // unknown id, so this endpoint only ever reveals download jobs.
            if (_userJobs.GetJobStatus(jobid, out var jobStatus))
            {
                if (jobStatus.Type != UserJobTypeInternal.FileDownload)
                {
                    return new ApiNotFound(string.Format(Resources.FileDownloadJobNotFound, jobid));
                }

                return Ok(new FileDownloadJob(jobStatus));
            }

            return new ApiNotFound(string.Format(Resources.FileDownloadJobNotFound, jobid));
        }
        
        /// <summary>
        /// Starts a file download to the specified destination.
        /// The source of the file download must be a fully qualified URI.
        /// The destination is relative to the user storage directory.
        /// </summary>
        /// <remarks>
        /// In most cases, the file name part of the source path will be re-used as the file name of the downloaded file.
        /// If a file name in the specified destination already exists, it will be overwritten.
        /// If the filename is not available, you must specify it explicitly using the filename argument.
        /// </remarks>
        /// <param name="arguments">The arguments.</param>
        /// <returns>
        /// A <see cref="FileDownloadJob"/> instance, containing the job id and file download targets.
        /// </returns>
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileDownloadJob))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the specified source is null, empty, not a fully qualified URI or does not contain a file name with extension.")]
        public ActionResult<FileDownloadJob> StartDownload([FromBody] FileDownloadArguments arguments)
        {
            // Order matters: the empty check runs before Uri validation and parsing, so a
            // null source never reaches either.
            if (string.IsNullOrEmpty(arguments.Source))
            {
                return new ApiBadRequest("The source must not be null or empty.");
            }
            
            if (!Uri.TryCreate(arguments.Source, UriKind.Absolute, out _))
            {
                return new ApiBadRequest("The source must be a fully qualified URI.");
            }
			
            // The Uri constructor throws on a string that is not absolute; the check above has
            // already answered such a source with a 400.
            var source = new Uri(arguments.Source);
            
            // An empty destination is allowed and is passed to GetPath unvalidated; only a
            // non-empty destination is checked.
            if (!string.IsNullOrEmpty(arguments.Destination.ToString()) && !FilePathHelper.ValidateRelativePath(arguments.Destination.ToString()))
            {
                return new ApiBadRequest("The destination must be a relative sub path of the user storage directory.");
            }
            
            var destination = _storage.GetPath(arguments.Destination);
            // Without an explicit FileName the last segment of the URI path is used, e.g.
            // "/files/show.zip" gives "show.zip"; a source ending in "/" yields an empty name and
            // is rejected below.
            var fileName = string.IsNullOrEmpty(arguments.FileName)
                ? System.IO.Path.GetFileName(source.AbsolutePath)
                : arguments.FileName;

            // A name must carry an extension, so "README" is refused even when given explicitly.
            if (string.IsNullOrEmpty(fileName) || !System.IO.Path.HasExtension(fileName))
            {
                return new ApiBadRequest("Could not extract a file name from the specified source.");
            }

            // The name is joined onto the destination directory, so separators, "." and ".." are
            // rejected to keep the target inside that directory; comparing against GetFileName
            // catches anything that still carries a path.
            if (fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0
                || fileName == "." || fileName == ".."
                || System.IO.Path.GetFileName(fileName) != fileName)
            {
                return new ApiBadRequest("The file name must not contain a path or invalid characters.");
            }
            
            // The full target path is built here; per the remarks an existing file at that path is
            // overwritten.
            var job = _userJobFactory.GetFileDownloadJob(source, System.IO.Path.Combine(destination, fileName), UserJobCreatorInternal.Api);
            _userJobs.AddJob(job);
            // The status is read back after AddJob; if the lookup fails, GetJobStatus returns null
            // and that null is handed to FileDownloadJob.
            var jobStatus = GetJobStatus(job.Key);
            return Ok(new FileDownloadJob(jobStatus));
        }
        
        /// <summary>
        /// Cancels a (possibly) running file download.
        /// </summary>
        /// <param name="jobid">The job id.</param>
        /// <returns>An empty response.</returns>
        [HttpPost("{jobid}/cancel")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if no file download job could be found for the specified job id.")]
        public IActionResult Cancel(int jobid)
        {
            // Cancel applies the same type filter as Get, so a non-download job id gets 404 and is
            // not cancelled.
            if (_userJobs.GetJobStatus(jobid, out var jobStatus))
            {
                if (jobStatus.Type == UserJobTypeInternal.FileDownload)
                {
                    _userJobs.CancelJob(jobid);
                    return Ok();
                }
            }
            
            return new ApiNotFound(string.Format(Resources.FileDownloadJobNotFound, jobid));
        }

        /// <summary>
        /// Reads a whole file from the chosen user location into memory and returns it as
        /// text/plain regardless of its real content.
        /// </summary>
        [HttpGet("{userLocation}/{relativePath}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the specified file is not available.")]
        public IActionResult GetBytes(UserLocation userLocation, string relativePath)
        {
            // Only the relative part is validated; the location base comes from storage and is
            // trusted as given.
            if (!FilePathHelper.ValidateRelativePath(relativePath))
            {
                return new ApiBadRequest("Path contains invalid characters.");
            }
            
            var destination = System.IO.Path.Combine(_storage.GetPath(userLocation), relativePath);
            if (System.IO.File.Exists(destination))
            {
                var bytes = System.IO.File.ReadAllBytes(destination);
                var fileName = System.IO.Path.GetFileName(destination);
                return File(bytes, "text/plain", fileName);
            }

            // A missing file is answered with 400, not 404, as documented by the attribute above.
            return new ApiBadRequest("File not found..");
        }
        
        /// <summary>
        /// Returns null when the job id is not found, instead of throwing.
        /// </summary>
        private IUserJobStatus GetJobStatus(int jobId) 
        {
            return _userJobs.GetJobStatus(jobId, out var jobStatus) ? jobStatus : null;
        }
    }
}
