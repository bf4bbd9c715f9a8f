/*
 * Defines six concrete controller kinds that differ only in the type designator and port count
 * they hand to the Controller base constructor, which builds their stored property namespace. The
 * base creates a Mac property plus three properties per port, so the port count decides how many
 * suffixed entries exist. For example, ButlerProController with 16 ports gets PortLength0 through
 * PortLength15, each defaulting to 512, with UniverseId defaulting to -1 and IsEpixEnabled to
 * false.
 */
namespace Torverex.Devices.Repository
{
    using Torverex.Contracts.Internal.KeyValueStore;

    public class ButlerController : Controller
    {
        /// <summary>
        /// Two ports, so the base creates PortLength0 and PortLength1, UniverseId0 and UniverseId1,
        /// and IsEpixEnabled0 and IsEpixEnabled1; it throws InvalidOperationException if the
        /// namespace for this identifier already exists.
        /// </summary>
        public ButlerController(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.ButlerController, identifier, 2)
        {

        }
    }

    /// <summary>
    /// SympholightDMX 16-Port on Ethernet Interface
    /// </summary>
    public class ButlerProController : Controller
    {
        public ButlerProController(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.ButlerProController, identifier, 16)
        {

        }
    }

    public class ButlerProEpixController : Controller
    {
        /// <summary>
        /// Uses the same 16-port layout as ButlerProController but registers under its own type
        /// designator, so the factory can tell the two apart.
        /// </summary>
        public ButlerProEpixController(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.ButlerProEpixController, identifier, 16)
        {

        }
    }

    /// <summary>
    /// SympholightDMX S2-Port on Ethernet Interface
    /// </summary>
    public class ButlerS2Controller : Controller
    {
        public ButlerS2Controller(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.ButlerS2Controller, identifier, 2)
        {

        }
    }

    public class ButlerXt2Controller : Controller
    {
        public ButlerXt2Controller(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.ButlerXt2Controller, identifier, 2)
        {

        }
    }

    /// <summary>
    /// Sympholight DMX2 on Ethernet Interface with Ethernet Bridging Capabilities
    /// </summary>
    public class ButlerXtController : Controller
    {
        /// <summary>
        /// Like the other two-port kinds, this constructor throws from the base when its property
        /// namespace already exists, so each identifier can be constructed only once.
        /// </summary>
        public ButlerXtController(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, ControllerTypes.ButlerXtController, identifier, 2)
        {

        }
    }
}
