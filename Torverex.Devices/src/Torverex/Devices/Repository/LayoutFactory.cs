/*
 * Turns a stored type string into a concrete repository Layout, so that a repository can rebuild
 * entries by type. Only the 2D and 3D layout type constants are recognised, and every other
 * argument is passed straight to the chosen constructor.
 */
using Torverex.Contracts.Internal.KeyValueStore;
using log4net;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     The factory that creates configurable objects for the device provider configuration repository.
    /// </summary>
    public class LayoutFactory : IStoredObjectFactory<Layout>
    {
        /// <summary Name="m_oLog">
        ///     Log4Net instance.
        /// </summary>
        private readonly ILog m_oLog = LogManager.GetLogger(Contracts.LogContext.DefaultName, "Torverex.Devices.Repository.LayoutFactory");

        public LayoutFactory() { }

        /// <inheritdoc/>
        public Layout CreateObject(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier)
        {
            switch(type)
            {
                case LayoutTypes.LAYOUT_2D:
                    return new Layout2D(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
                case LayoutTypes.LAYOUT_3D:
                    return new Layout3D(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier);
            }

            // An unknown type is logged and answered with null rather than an exception, so
            // anything calling CreateObject has to cope with a null layout.
            m_oLog.ErrorFormat(Resources.CouldNotCreateObjectOfType, type);
            return null;
        }
    }
}
