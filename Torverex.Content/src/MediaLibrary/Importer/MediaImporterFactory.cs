/*
 * Picks an importer for a source file: a file that DotNetZip recognizes as a zip archive is
 * treated as a media package and gets a MediaPackageImporter, and any other file goes to
 * VideoImporter for encoding. Both importers share the MediaManager given at construction, and
 * package importers also receive this class's static logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using log4net;
using Ionic.Zip;

namespace Torverex.Content.MediaLibrary.Importer
{
    public class MediaImporterFactory
    {
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly MediaManager _mediaManager;

        public MediaImporterFactory(MediaManager mediaManager)
        {
            if (mediaManager == null)
            {
                throw new ArgumentNullException(nameof(mediaManager));
            }

            _mediaManager = mediaManager;
        }

        /// <summary>
        /// Every non-zip file falls through to a video importer, so name and encodeParams are used
        /// only on that path.
        /// </summary>
        public IMediaImporter CreateMediaImporter(string name, Guid parentId, string sourceFilePath, Contracts.Content.IEncodingParameters encodeParams)
        {
            // check media package
            if (IsMediaPackage(sourceFilePath))
            {
                return new MediaPackageImporter(Logger, _mediaManager, parentId, sourceFilePath);
            }

            return new VideoImporter(_mediaManager, name, parentId, sourceFilePath, encodeParams);
        }

        /// <summary>
        /// Returns null instead of a video importer when the file is not a zip, so callers must
        /// check the result.
        /// </summary>
        public IMediaImporter CreateMediaPackageImporter(Guid parentId, string sourceFilePath)
        {
            // check media package
            if (IsMediaPackage(sourceFilePath))
            {
                return new MediaPackageImporter(Logger, _mediaManager, parentId, sourceFilePath);
            }

            return null;
        }

        /// <summary>
        /// Only BadReadException and ZipException are logged and reported as false; any other
        /// exception from IsZipFile reaches the caller.
        /// </summary>
        public static bool IsMediaPackage(string sourceFilePath)
        {
            try
            {
               return ZipFile.IsZipFile(sourceFilePath);
            }
            catch (BadReadException ex)
            {
                Logger.Error("Unexpected BadReadException: " + sourceFilePath, ex);
                return false;
            }
            catch (ZipException ex)
            {
                Logger.Error("Unexpected ZipException: " + sourceFilePath, ex);
                return false;
            }
        }
    }
}
