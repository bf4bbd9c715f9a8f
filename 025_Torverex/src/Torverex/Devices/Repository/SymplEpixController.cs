using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     A fixture base that represents a Sympholight 'ePIX' controller
    /// </summary>
    public class SymplEpixController : Controller
    {
        /// <summary>
        /// Registers under the type "ePIX" and passes 2 as the last Controller argument, where the
        /// Pro variant passes 8.
        /// </summary>
        public SymplEpixController(IStoredRepositoryAccessor database,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory,
            string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, "ePIX", identifier, 2)
        {
        }
    }
}
