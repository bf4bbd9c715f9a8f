using System;
using System.IO;
using System.Linq;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;
using License.Attributes;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using SympholightWebApi.Entities.MediaLibrary;
using SympholightWebApi.ResponseCodes;
using File = System.IO.File;
using System.Net;
using SympholightWebApi.Controllers.Utils;

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Routes resolve to api/MediaLibrary. Every action requires authorization and carries the
    /// media library license option.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    [RestLicense(LicenseOptions.UseMediaLibrary)]
    public class MediaLibraryController : ControllerBase
    {
        /// <summary>
        /// These are set once in the constructor and never reassigned. Since the constructor
        /// rejects null for each, the actions use them without null checks.
        /// </summary>
        private readonly IMediaLibraryProvider _mediaLibrary;
        private readonly IDesignTimeContentProvider _designTimeContentProvider;
        private readonly IUserJobs _userJobs;
        private readonly IUserStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaLibraryController" /> class.
        /// </summary>
        /// <param name="mediaLibrary">The media library.</param>
        /// <param name="designTimeContentProvider">The design time content provider.</param>
        /// <param name="userJobs">The user jobs.</param>
        /// <param name="storage">The user storage.</param>
        /// <exception cref="ArgumentNullException">mediaLibrary</exception>
        /// <exception cref="System.ArgumentNullException">
        /// mediaLibrary
        /// or
        /// designTimeContentProvider
        /// or
        /// userJobs
        /// or
        /// storage
        /// </exception>
        public MediaLibraryController(IMediaLibraryProvider mediaLibrary,
            IDesignTimeContentProvider designTimeContentProvider,
            IUserJobs userJobs,
            IUserStorage storage)
        {
            // The checks run in parameter order, so when several arguments are null the exception
            // names the first one.
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException(nameof(mediaLibrary));
            }
            if (designTimeContentProvider == null)
            {
                throw new ArgumentNullException(nameof(designTimeContentProvider));
            }
            if (userJobs == null)
            {
                throw new ArgumentNullException(nameof(userJobs));
            }
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            _mediaLibrary = mediaLibrary;
            _designTimeContentProvider = designTimeContentProvider;
            _userJobs = userJobs;
            _storage = storage;
        }

        /// <summary>
        /// Gets all media items that have been imported into torveRex via <see cref="ImportVideo"/> and elsewhere, preferably
        /// in a tree view.
        /// To obtain an entire flat list, specify any value other than <c>tree</c> as the value of <paramref name="view"/>.
        /// </summary>
        /// <param name="view">
        /// If <c>tree</c>, the result is a file system tree view of the media library;
        /// otherwise, the result is a flat list of media file system entries in the media library.
        /// The default value is <c>tree</c>.
        /// </param>
        /// <response code="200">Returns the list of all media items in the library.</response>
        /// <returns></returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(MediaLibraryItem[]))]
        public ActionResult<MediaLibraryItem[]> GetAll(string view = "tree")
        {
            // This is an ordinal, case-sensitive match, so only exactly "tree" gives the tree
            // view. "Tree", null or any other value yields the flat list. Omitting the parameter
            // uses the default and gives the tree.
            if (view == "tree")
            {
                // Sorting happens after mapping, so it uses the entity's DisplayName. In tree mode
                // only the top-level sequence is sorted here.
                return Ok(_mediaLibrary.ItemTree.Select(MediaLibraryItem.CreateMediaLibraryItem).OrderBy(item => item.DisplayName));
            }

            return Ok(_mediaLibrary.Items.Select(MediaLibraryItem.CreateMediaLibraryItem).OrderBy(item => item.DisplayName));
        }

        /// <summary>
        /// Removes a media item denoted by the specified identifier from the torveRex media library.
        /// </summary>
        /// <param name="id">The identifier of the media library item.</param>
        /// <response code="200">If the media library item with the specified identifier was successfully removed from the torveRex media library.</response>
        /// <response code="400">Returned if the specified id was empty.</response>
        /// <response code="404">Returned if a media item with the specified id could not be found.</response>
        /// <returns></returns>
        [HttpPost]
        [Route("{id}/remove")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiBadRequest), Description = "Returned if the specified id was empty.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiNotFound), Description = "Returned if a media item with the specified id could not be found.")]
        public ActionResult Remove(Guid id)
        {
            // An empty Guid is rejected with 400 before the library is queried, so it never
            // reaches Contains or Remove.
            if (Guid.Empty == id)
            {
                return new ApiBadRequest(Properties.Resources.MediaItemIdMustNotBeEmpty);
            }

            // Existence is checked first so that a missing item answers 404 rather than reaching
            // Remove.
            if (!_mediaLibrary.Contains(id))
            {
                return new ApiNotFound(Properties.Resources.MediaItemWithTheSpecifiedIdCouldNotBeFound);
            }

            _mediaLibrary.Remove(id);

            return Ok();
        }

        /// <summary>
        /// Checks if the media item denoted by its identifier is used by any action, panel or input device.
        /// </summary>
        /// <param name="id">The media item identifier.</param>
        /// <response code="200">Returns whether the media item with the specified identifier is in use.</response>
        /// <response code="400">Returned if the specified id was empty.</response>
        /// <returns></returns>
        [HttpGet]
        [Route("{id}/isiteminuse")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IsItemInUseResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiBadRequest), Description = "Returned if the specified id was empty.")]
        public ActionResult<IsItemInUseResult> IsItemInUse(Guid id)
        {
            // Only the empty Guid is rejected. An id that is not in the library is not looked up
            // and goes straight to IsInUse.
            if (Guid.Empty == id)
            {
                return new ApiBadRequest(Properties.Resources.MediaItemIdMustNotBeEmpty);
            }

            return Ok(new IsItemInUseResult(_designTimeContentProvider.IsInUse(id)));
        }

        /// <summary>
        /// Obtains all jobs that import a video into the torveRex media library.
        /// </summary>
        /// <response code="200">Returns the list of all import video jobs.</response>
        [HttpGet]
        [Route("video/import")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ImportVideoJob[]))]
        public ActionResult<ImportVideoJob[]> GetAllImportVideoJobs()
        {
            // The job list holds every user job type, and only ImportVideo jobs are kept. ToArray
            // takes the snapshot before the response is written.
            return Ok(_userJobs.GetJobStatus()
                .Where(job => job.Type == UserJobTypeInternal.ImportVideo)
                .Select(job => new ImportVideoJob(job))
                .ToArray());
        }

        /// <summary>
        /// Obtains the job denoted by its identifier that imports a video into the torveRex media library.
        /// </summary>
        /// <param name="jobid">The job identifier.</param>
        /// <response code="200">Returns the import video job.</response>
        /// <response code="404">Returned if no import video job with the specified jobId can be found.</response>
        [HttpGet]
        [Route("video/import/{jobid}")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if no file download job with the specified jobId can be found.")]
        public ActionResult<ImportVideoJob> GetImportVideoJob(int jobid)
        {
            if (_userJobs.GetJobStatus(jobid, out IUserJobStatus jobStatus))
            {
                // Job ids are shared by all user job types. An existing job of another type
                // therefore gets the same 404 as an id that does not exist.
                if (jobStatus.Type != UserJobTypeInternal.ImportVideo)
                {
                    return new ApiNotFound(string.Format(Properties.Resources.ImportVideoJobNotFound, jobid));
                }

                return Ok(new ImportVideoJob(jobStatus));
            }

            return new ApiNotFound(string.Format(Properties.Resources.ImportVideoJobNotFound, jobid));
        }

        /// <summary>
        /// Cancels the job denoted by its identifier that imports a video into the torveRex media library.
        /// </summary>
        /// <param name="jobid">The job identifier.</param>
        /// <response code="200">Returned if the import video job was cancelled.</response>
        /// <response code="404">Returned if no import video job could be found for the specified job id.</response>
        [HttpPost]
        [Route("video/import/{jobid}/cancel")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if no import video job could be found for the specified job id.")]
        public IActionResult CancelImportVideoJob(int jobid)
        {
            if (_userJobs.GetJobStatus(jobid, out IUserJobStatus jobStatus))
            {
                // Only ImportVideo jobs are cancelled. A job of any other type with this id is
                // left untouched and reported as not found.
                if (jobStatus.Type == UserJobTypeInternal.ImportVideo)
                {
                    _userJobs.CancelJob(jobid);
                    return Ok();
                }
            }

            return new ApiNotFound(string.Format(Properties.Resources.ImportVideoJobNotFound, jobid));
        }

        /// <summary>
        /// Starts a background process that imports the specified video file into the torveRex media library.
        /// This method will not try to load the imported media into its image receivers, and after a successful import,
        /// a project file containing the torveRex media library must be saved.
        /// </summary>
        /// <param name="importVideoArguments">The information that describes the source file and source that it can be obtained from.</param>
        /// <response code="200">The job context is returned.</response>
        /// <response code="400">Returned if the specified source filename is null or empty, or the media library folder is not a relative sub path.</response>
        /// <response code="404">Returned if the source file could not be found in the source location.</response>
        [HttpPost]
        [Route("video/import")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ImportVideoJob))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if no import video job could be found for the specified job id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the specified source file name is null, empty, not relative sub path or does not contain a file name with extension.")]
        public ActionResult<ImportVideoJob> ImportVideo([FromBody] ImportVideoArguments importVideoArguments)
        {
            // An empty filename is rejected before path validation, so it gets its own message.
            if (string.IsNullOrEmpty(importVideoArguments.SourceFilename))
            {
                return new ApiBadRequest(Properties.Resources.SourceFilenameMustNotBeNullOrEmpty);
            }

            // Both paths are validated before anything is combined. Path.Combine returns its
            // second argument unchanged when that argument is rooted, so a rooted SourceFilename
            // would replace the storage directory. MediaLibraryFolder is not combined here, but it
            // is validated and then passed on to the job.
            if (!FilePathHelper.ValidateRelativePath(importVideoArguments.MediaLibraryFolder) ||
                !FilePathHelper.ValidateRelativePath(importVideoArguments.SourceFilename))
            {
                return new ApiBadRequest("The source must be a relative sub path of the user storage directory.");
            }

            // Source selects the storage location, and the filename is resolved inside it.
            string completeSourcePath = Path.Combine(_storage.GetPath(importVideoArguments.Source),
                importVideoArguments.SourceFilename);

            // The file must exist at request time. A missing file answers 404, and no job is
            // created.
            if (!System.IO.File.Exists(completeSourcePath))
            {
                return new ApiNotFound(Properties.Resources.SourceFileNotFoundInSourceLocation);
            }

            // The job receives the arguments both as separate values and as the whole object, and
            // it is marked as created by an external user.
            IImportVideoJob job = _mediaLibrary.GetImportVideoJob(importVideoArguments.Name,
                                                                  importVideoArguments.SourceFilename,
                                                                  importVideoArguments.Source,
                                                                  importVideoArguments.MediaLibraryFolder,
                                                                  importVideoArguments,
                                                                  UserJobCreatorInternal.ExternalUser);

            // The job is started before its status is read, so the returned status is taken after
            // the start.
            job.Start();

            // The status is looked up in the job registry by the id the job was given.
            IUserJobStatus jobStatus = GetJobStatus(job.JobId);

            return Ok(new ImportVideoJob(jobStatus));
        }

        /// <summary>
        /// Wraps the try-get pattern. It returns the status when the id is known and null
        /// otherwise.
        /// </summary>
        private IUserJobStatus GetJobStatus(int jobId)
        {
            if (_userJobs.GetJobStatus(jobId, out IUserJobStatus jobStatus))
            {
                return jobStatus;
            }

            return null;
        }
    }
}
