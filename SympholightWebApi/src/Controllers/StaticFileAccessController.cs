/*
 * Serves files to authorized callers from a "public_html" folder under the configured user storage
 * directory, when static file hosting is enabled. Get refuses the request unless hosting is on,
 * the path has no "..", and the resolved path lies inside that folder, then returns the file with
 * a content type chosen from its extension; each refusal is a 400 with a message.
 */
using System;
using System.IO;
using Torverex.Contracts.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;

// ReSharper disable once InconsistentNaming

namespace SympholightWebApi.Controllers
{
    [Route("[controller]")]
    [ApiController]
    [Authorize]
    public class StaticFileAccessController : ControllerBase
    {
        private readonly ISympholightConfigurationInternal _configuration;

        public StaticFileAccessController(ISympholightConfigurationInternal configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

                /// <summary>
                /// Hidden from API descriptions; a plain {path} parameter matches one route
                /// segment.
                /// </summary>
                [HttpGet("{path}")]
                [ApiExplorerSettings(IgnoreApi = true)]
                public IActionResult Get(string path)
                {
                    if (!_configuration.IsStaticFileHostingEnabled)
                    {
                        return new BadRequestObjectResult("Static file hosting is disabled.");
                    }

                    // A plain substring test, so a name like "a..b.txt" is refused too.
                    if (path.Contains(".."))
                    {
                        return new BadRequestObjectResult("The usage of \"..\" in the path is not allowed.");
                    }

                    string baseDirectory = Path.GetFullPath(Path.Combine(_configuration.UserStorageDirectory, "public_html"));
                    string fullFilePath = Path.GetFullPath(Path.Combine(baseDirectory, path));
                    // The trailing separator stops a sibling such as "/data/public_html2/x" from
                    // passing for base "/data/public_html", and it also rejects the base folder
                    // itself; an absolute path, which Path.Combine keeps as is, fails here too.
                    string basePrefix = baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                    if (!fullFilePath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return new BadRequestObjectResult("The path must point to a file inside the public folder.");
                    }

                    FileExtensionContentTypeProvider mimeTypeProvider = new FileExtensionContentTypeProvider();

                    // Only files with a known extension are served; an unknown extension gets the
                    // same 400 as a missing file.
                    if(System.IO.File.Exists(fullFilePath) && mimeTypeProvider.TryGetContentType(fullFilePath, out string mimeType))
                    {
                        return PhysicalFile(fullFilePath, mimeType);
                    }

                    return new BadRequestObjectResult($"Could not find a file at path \"{fullFilePath}\"");
                }
    }
}
