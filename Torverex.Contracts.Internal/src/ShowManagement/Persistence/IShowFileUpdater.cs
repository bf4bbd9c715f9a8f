/*
 * Turns a show file from one of the supported previous versions into an updated show file.
 */
using System.Collections.ObjectModel;
namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{

    public interface IShowFileUpdater
    {
        ReadOnlyCollection<int> GetSupportedPreviousVersions();

        IPersistentShowFile UpdateShowFile(IPersistentShowFile previousShowFile);
    }
}
