/*
 * Imports the fixture library from a zip archive, a stream or a default, and exports it into a
 * name-to-stream media map. It can also be read back as a stream.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torverex.Contracts.Internal.ShowManagement.Persistence.FixtureLibrary
{
    public interface IFixtureLibraryManager
    {
        event EventHandler LibraryImported;

        bool UsesCustomLibrary { get; }

        bool ImportFromFile(ZipFile zipFile);
        void ImportDefaultLibrary();
        void ImportFromStream(Stream libraryStream);
        /// <summary>
        /// Because media is passed by ref, the call may replace the caller's dictionary and not
        /// just add to it.
        /// </summary>
        void ExportToFile(ref Dictionary<string, Stream> media);

        Stream GetFixtureLibrary(ZipFile zipFile);
        FileStream GetFixtureLibrary();
    }
}
