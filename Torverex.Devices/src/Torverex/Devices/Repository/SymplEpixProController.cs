using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     A fixture base that represents a Sympholight 'ePIX Pro' controller
    /// </summary>
    public class SymplEpixProController : Controller
    {
        /// <summary>
        /// Registers under ControllerTypes.SymplEpixProController and passes 8 as the last Controller argument, where
        /// the plain ePIX variant passes 2.
        /// </summary>
        public SymplEpixProController(IStoredRepositoryAccessor database,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory,
            string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.SymplEpixProController, identifier, 8)
        {
        }
    }
}
