namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torverex.Contracts.Internal.RdmCommand;

    using log4net;

    /// <summary class="internal">
    /// Holds the RDM Command Template Libraries that the reader finds on disk. The libraries are
    /// replaced as a whole on every load.
    /// </summary>
    public class RdmCommandTemplateLibraryManager : IRdmCommandTemplateLibraryManager
    {
        #region Constants and Fields

        private readonly IRdmCommandTemplateLibraryReader _reader;

        private readonly ILog _notify;

        private IReadOnlyList<IRdmCommandTemplateLibrary> _libraries = new IRdmCommandTemplateLibrary[0];

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the RDM Command Template Library Manager.</summary>
        /// <param name="reader">Reads the libraries from the files on disk.</param>
        public RdmCommandTemplateLibraryManager(IRdmCommandTemplateLibraryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this._reader = reader;
            this._notify = LogManager.GetLogger("Notify", "RDM Command Template Library Manager");
        }

        #endregion

        #region Public Properties

        /// <summary>The libraries of the last successful load; empty before the first one.</summary>
        public IReadOnlyList<IRdmCommandTemplateLibrary> Libraries
        {
            get
            {
                return this._libraries;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>Loads all RDM Command Template Libraries from disk.</summary>
        /// <returns>True if the libraries could be read; false keeps the libraries loaded before.</returns>
        public bool LoadPersistentLibraries()
        {
            try
            {
                // The reader adds null for files it cannot read; those are skipped here.
                this._libraries = this._reader.ImportTemplateLibraries()
                    .Where(library => library != null)
                    .ToList();
                return true;
            }
            catch (Exception e)
            {
                this._notify.Error("Failed to load the RDM Command Template Libraries.", e);
                return false;
            }
        }

        #endregion
    }
}
