/*
 * Loads RDM command template libraries from .slrt XML files in the per-user data folder. Before
 * reading, ImportTemplateLibraries copies in any factory files from the common data folder that
 * the user folder lacks. It then deserializes each user file into an RdmCommandTemplateLibrary,
 * validating it against an XSD embedded in the assembly. Failures while copying or deserializing a
 * file are logged through the Notify logger rather than thrown, so a bad file is dropped and the
 * rest are still returned. The two folder paths are fixed in the constructor and shared by the
 * copy and read steps.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.RdmCommand;

    using log4net;

    /// <summary class="internal">Reads the RDM Command Template Library from the files on disk.</summary>
    public class RdmCommandTemplateLibraryReader : IRdmCommandTemplateLibraryReader
    {
        #region Constants and Fields

        /// <summary>
        /// Subfolder name appended to both root paths.
        /// </summary>
        private const string RdmCommandDirectory = "RDM Command Templates";

        /// <summary>
        /// Stored without the dot; search patterns are built as "*.slrt".
        /// </summary>
        private const string TemplateFileExtension = "slrt";

        /// <summary>
        /// Per-user folder that files are copied into and then read from.
        /// </summary>
        private readonly string _userTemplateLocation;

        /// <summary>
        /// Only a source of factory files; libraries are never read from here directly.
        /// </summary>
        private readonly string _commonTemplateLocation;

        private readonly ILog _notify;

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the RDM Command Template Library Reader.</summary>
        /// <param name="pathHelper">Help class to calculate the paths.</param>
        public RdmCommandTemplateLibraryReader(IPathHelper pathHelper)
        {
            if (pathHelper == null)
            {
                throw new ArgumentNullException("pathHelper");
            }

            this._notify = LogManager.GetLogger("Notify", "RDM Command Template Library Reader");
            this._userTemplateLocation = pathHelper.GetPath(
                RootPathKind.LocalData,
                VersionedPath.Included,
                new[] { RdmCommandDirectory });
            this._commonTemplateLocation = pathHelper.GetPath(
                RootPathKind.CommonData,
                VersionedPath.Included,
                new[] { RdmCommandDirectory });
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Existing user files are never overwritten, so user edits survive and only new factory
        /// files are added. Any exception, such as a permission error, is logged and swallowed so
        /// that import still proceeds with whatever the user folder holds.
        /// </summary>
        private void CopyFactoryLibrariesFromCommonToUserAppData()
        {
            try
            {
                // If the common folder is missing there is nothing to copy, and the user folder is
                // not created either.
                if (!Directory.Exists(this._commonTemplateLocation))
                {
                    return;
                }

                if (!Directory.Exists(this._userTemplateLocation))
                {
                    Directory.CreateDirectory(this._userTemplateLocation);
                }

                foreach (var templateFile in Directory.EnumerateFiles(this._commonTemplateLocation, "*." + TemplateFileExtension))
                {
                    string templateName = Path.GetFileName(templateFile);
                    if (!string.IsNullOrEmpty(templateName))
                    {
                        // Only copy files from source to destination if they don't exist in the destination.
                        if (!File.Exists(Path.Combine(this._userTemplateLocation, templateName)))
                        {
                            File.Copy(templateFile, Path.Combine(this._userTemplateLocation, templateName));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this._notify.Error("Failed to import RDM Command Templates.", e);
            }
        }

        /// <summary>Reads the RDM Command Template Library from the files on disk.</summary>
        /// <returns>All available RDM Command Template Libraries.</returns>
        public IList<IRdmCommandTemplateLibrary> ImportTemplateLibraries()
        {
            // Copy the template library to the user's app data directory so that they can edit them if necessary.
            this.CopyFactoryLibrariesFromCommonToUserAppData();

            var libraries = new List<IRdmCommandTemplateLibrary>();

            // Enumerate all template library files and return a library for each one.
            if (Directory.Exists(this._userTemplateLocation))
            {
                // The list is filled eagerly, so enumeration of the folder finishes before any
                // file is opened.
                var templateFiles = new List<string>(Directory.EnumerateFiles(this._userTemplateLocation, "*." + TemplateFileExtension));
                foreach (var templateFile in templateFiles)
                {
                    // FromXml returns null for unreadable files, and those files are skipped.
                    var library = this.FromXml(templateFile);
                    if (library != null)
                    {
                        libraries.Add(library);
                    }
                }
            }

            // Empty when the user folder does not exist or when no file could be read.
            return libraries;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The schema is reloaded from the embedded resource on every call. If the resource is
        /// missing, the schema set stays empty and the file is read with no schema to check
        /// against.
        /// </summary>
        private IRdmCommandTemplateLibrary FromXml(string file)
        {
            var schemaSet = new XmlSchemaSet();

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream("SympholightCore.Properties.RdmCommandTemplateSchema.xsd"))
            {
                if (stream != null)
                {
                    // HandleValidationEvent receives problems found while parsing the XSD itself.
                    XmlSchema xsdSchema = XmlSchema.Read(stream, this.HandleValidationEvent);
                    schemaSet.Add(xsdSchema);
                }
            }

            // CheckCharacters false lets characters outside XML's allowed range through, and
            // ProcessIdentityConstraints enforces the schema's key and unique constraints. The
            // settings carry no validation handler, so a schema error in the template surfaces as
            // an exception from Deserialize and ends in the catch below.
            XmlReaderSettings settings = new XmlReaderSettings
                                             {
                                                 CheckCharacters = false,
                                                 ValidationType = ValidationType.Schema,
                                                 Schemas = schemaSet,
                                                 ValidationFlags = XmlSchemaValidationFlags.ProcessIdentityConstraints | XmlSchemaValidationFlags.ReportValidationWarnings
                                             };

            try
            {
                var serializer = new XmlSerializer(typeof(RdmCommandTemplateLibrary));
                // FileShare.ReadWrite allows the file to be opened while another process has it
                // open for writing.
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    return (RdmCommandTemplateLibrary)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                // XmlSerializer usually wraps the real cause in an inner exception, so that
                // message is appended too; returning null makes ImportTemplateLibraries skip the
                // file.
                this._notify.Error("Error while reading RdmCommandTemplateLibrary from \"" + file + "\". " + e.Message + " " + e.InnerException?.Message + ". Template file will be safely ignored.");
                return null;
            }
        }

        /// <summary>
        /// Maps warning severity to a Warn entry and error severity to an Error entry, the only two
        /// values XmlSeverityType has.
        /// </summary>
        private void HandleValidationEvent(object sender, ValidationEventArgs e)
        {
            string message;
            if (e.Severity == XmlSeverityType.Warning)
            {
                message = "Problem while reading RdmCommandTemplateLibrary. " + e.Message;
                this._notify.Warn(message);
            }
            else if (e.Severity == XmlSeverityType.Error)
            {
                message = "Error while reading RdmCommandTemplateLibrary. " + e.Message;
                this._notify.Error(message);
            }
        }

        #endregion
    }
}
