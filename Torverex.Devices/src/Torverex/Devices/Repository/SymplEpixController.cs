using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     A fixture base that represents a Sympholight 'ePIX' controller
    /// </summary>
    public class SymplEpixController : Controller
    {
        /// <summary>
        /// Registers under ControllerTypes.SymplEpixController and passes 2 as the last Controller argument, where the
        /// Pro variant passes 8.
        /// </summary>
        public SymplEpixController(IStoredRepositoryAccessor database,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory,
            string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.SymplEpixController, identifier, 2)
        {
        }
    }
}
