/*
 * Maps a controller type string to the matching Controller subclass and builds it with the
 * caller's storage accessor, property factories, repository identifier and object identifier. Each
 * known type gets a fresh instance whose constructor sets up its stored properties. An
 * unrecognised type is logged as an error and yields null rather than an exception, so callers
 * must check the result.
 */
namespace Torverex.Devices.Repository
{
    using Torverex.Contracts.Internal.KeyValueStore;
    using log4net;

    /// <summary>
    /// Class <see cref="ControllerFactory"/> is used to create <see cref="Controller"/> instances drom the controller factory.
    /// The create method logs an error and returns null if the type is not known to the factory.
    /// </summary>
    /// <seealso cref="Contracts.Internal.KeyValueStore.IStoredObjectFactory{Torverex.Devices.Repository.Controller}" />
    public class ControllerFactory : IStoredObjectFactory<Controller>
    {
        /// <summary>
        /// The logger is per instance and is used only for the unknown-type error in CreateObject.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(Contracts.LogContext.DefaultName, Contracts.LogContext.Devices.Factories);

        /// <summary>
        /// Creates a new object of type sympholight controller.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="propertyFactory">The property factory.</param>
        /// <param name="repositoryIdentifier">The repository identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns></returns>
        public Controller CreateObject(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier)
        {
            // Matching is an exact, case-sensitive string comparison against the ControllerTypes
            // constants, and a null type matches no case and falls to default. For example,
            // passing the value of ControllerTypes.ButlerXtController returns a new
            // ButlerXtController with two ports.
            switch (type)
            {
                // Construction errors are not caught here: a Butler controller whose property
                // namespace already exists throws InvalidOperationException straight to the
                // caller.
                case ControllerTypes.ButlerController:
                    return new ButlerController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.ButlerProController:
                    return new ButlerProController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.ButlerProEpixController:
                    return new ButlerProEpixController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.ButlerS2Controller:
                    return new ButlerS2Controller(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.ButlerXtController:
                    return new ButlerXtController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.ButlerXt2Controller:
                    return new ButlerXt2Controller(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.Eth2DaliController:
                    return new Eth2DaliController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.SymplBrisaBexler:
                    return new SymplBrisaBexler(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.SymplEpixController:
                    return new SymplEpixController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.SymplDmxProController:
                    return new SymplDmxProController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case ControllerTypes.SymplEpixProController:
                    return new SymplEpixProController(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                default:
                    // The unmatched type string is written into the error message so the failing
                    // value shows in the log.
                    _logger.ErrorFormat(Contracts.KeyEntries.CouldNotCreateObjectOfType, type);
                    break;
            }
            // Reached only from default, since every case returns; the null tells the caller that
            // no controller was made.
            return null;
        }
    }
}
