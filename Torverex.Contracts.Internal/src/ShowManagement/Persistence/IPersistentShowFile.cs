using System.IO;

namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    /// <summary>
    /// The whole show content as one unit that can be written out.
    /// </summary>
    public interface IPersistentShowFile
    {
        /// <summary>
        /// Save all models to the stream as XML.
        /// </summary>
        void SaveToXml(Stream xmlStream);
    }
}
