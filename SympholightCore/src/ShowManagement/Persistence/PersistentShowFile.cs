using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace SympholightCore.ShowManagement.Persistence
{
    #region PersistentShowFile Extensions

    static class PersistentShowFileExtensions
    {
        /// <summary>
        /// This method returns true if the version indicated in the parameter has a higher version number than the called ProjectModelVersion.
        /// </summary>
        /// <param name="projectVersion">This protect model version that you want to compare.</param>
        /// <param name="versionToCompare">The version you want to compare to.</param>
        /// <returns></returns>
        public static Boolean IsNewer(this PersistentShowFileVersion projectVersion, Version versionToCompare)
        {
            // The stored value and build are joined into one version, e.g. value "2.3" and build 7
            // give 2.3.7.
            var asVersion = projectVersion.ToVersion();
            // Keeps only major, minor and build, so any revision on the compared version plays no
            // part.
            versionToCompare = new Version(versionToCompare.Major, versionToCompare.Minor, versionToCompare.Build);

            // For the version to be comparable, it needs to have the same number of component parts, therefore the number of dots is the same
            if(versionToCompare.Build == 0)
            {
                // When the compared version has build 0, the build is dropped here too, e.g. 2.3.7
                // against 2.3.0 compares as 2.3 against 2.3, which is not newer.
                asVersion = new Version(asVersion.Major, asVersion.Minor);
            }
                
            return asVersion > versionToCompare;
        }

        /// <summary>
        /// This method converts the project file version to a compareable class.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Version ToVersion(this PersistentShowFileVersion version)
        {
            // Throws when the value is null or not a dotted number, since Version.Parse accepts no
            // other form.
            return Version.Parse(version.Value + string.Format(".{0}", version.Build));
        }
    }

    #endregion

    #region PersistentShowFile class

    /// <summary>
    /// Represents a Sympholight show file with all models. This class is only meant to be used for
    /// persistence and should not be used anywhere else.
    /// </summary>
    [Serializable]
    [XmlRoot("SympholightShow")]
    public sealed class PersistentShowFile : Torverex.Contracts.Internal.ShowManagement.Persistence.IPersistentShowFile
    {
        #region Static Methods

        /// <summary>
        /// One serializer per thread, created on first use, so separate threads never share one
        /// instance.
        /// </summary>
        [ThreadStatic]
        private static XmlSerializer _xmlSerializer;

        /// <summary>
        /// Deserializes a sympholight show file from the specified stream.
        /// </summary>
        /// <param name="xmlStream">The stream to read serialized data from, which should contain an XML representation
        /// of a sympholight show file.</param>
        /// <returns>The represented sympholight show file instance.</returns>
        public static PersistentShowFile FromXml(Stream xmlStream)
        {
            if (_xmlSerializer == null)
            {
                _xmlSerializer = new XmlSerializer(typeof(PersistentShowFile));
            }
            // Character checking is off so files holding characters invalid in XML still load
            // instead of failing.
            var readerSettings = new XmlReaderSettings { CheckCharacters = false };
            using (var xmlReader = XmlReader.Create(xmlStream, readerSettings))
            {
                // Throws InvalidOperationException when the XML does not match the show file
                // layout; nothing is caught here.
                return (PersistentShowFile) _xmlSerializer.Deserialize(xmlReader);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes this sympholight file to the specified stream.
        /// </summary>
        /// <param name="xmlStream">The stream to write the serialized XML data to.</param>
        public void SaveToXml(Stream xmlStream)
        {
            // Unrecognised data kept from reading is cleared on every model before writing, so it
            // is not written back out. This changes the models in place.
            if (Models != null)
            {
                for (int i = 0; i < Models.Count; i++)
                {
                    Models[i].UnknownAttributes = null;
                    Models[i].UnknownElements = null;
                }
            }
            if (_xmlSerializer == null)
            {
                _xmlSerializer = new XmlSerializer(typeof(PersistentShowFile));
            }
            _xmlSerializer.Serialize(xmlStream, this);
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Version history of the file, each item written as a "Version" element.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Version")]
        public List<PersistentShowFileVersion> Versions;

        /// <summary>
        /// Models, each written as a "Model" element whose concrete type must be one listed on
        /// PersistentModel.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Model")]
        public List<PersistentModel> Models;

        [XmlAttribute]
        public int Version;

        [XmlAttribute]
        public Guid ShowId;

        [XmlAttribute]
        public Guid SaveId;

        [XmlAttribute]
        public string Timestamp;

        #endregion
    }

    #endregion

    #region PersistentShowFileVersion class

    /// <summary>
    /// This represents a history of version numbers for a project file.
    /// </summary>
    [Serializable]
    public sealed class PersistentShowFileVersion
    {
        [XmlAttribute]
        public string Value;

        [XmlAttribute]
        public int Build;

        [XmlAttribute]
        public string Timestamp;
    }

    #endregion
}
