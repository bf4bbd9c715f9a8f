/*
 * Controller for the device type the system model observer maps to "eth2dali", passing that fixed
 * type name and the value 1 to the base controller constructor.
 */
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    public class Eth2DaliController : Controller
    {
        public Eth2DaliController (IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier) : base (
            database, propertyFactory, propertySetFactory, repositoryIdentifier, "eth2dali", identifier, 1)
        {
        }
    }
}
