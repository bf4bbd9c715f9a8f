using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     A fixture base that represents a Sympholight 'DMX Pro' controller
    /// </summary>
    public class SymplDmxProController : Controller
    {
        /// <summary>
        /// Registers under ControllerTypes.SymplDmxProController and passes 8 as the last Controller argument, where
        /// the plain variant passes 2.
        /// </summary>
        public SymplDmxProController(IStoredRepositoryAccessor database,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory,
            string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.SymplDmxProController, identifier, 8)
        {
        }
    }
}
