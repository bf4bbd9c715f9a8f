using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     A fixture base that represents a Sympholight 'DMX' controller
    /// </summary>
    public class SymplBrisaBexler : Controller
    {
        /// <summary>
        /// Registers under ControllerTypes.SymplBrisaBexler and passes 2 as the last Controller argument, where the
        /// Pro variant passes 8.
        /// </summary>
        public SymplBrisaBexler(IStoredRepositoryAccessor database,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory,
            string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.SymplBrisaBexler, identifier, 2)
        {
        }
    }
}
