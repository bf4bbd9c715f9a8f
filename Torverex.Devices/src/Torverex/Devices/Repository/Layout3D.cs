/*
 * Three-dimensional repository layout that adds nothing to Layout. It only passes the fixed type
 * string "Layout3D" to the base constructor, which builds the Settings namespace and its
 * properties.
 */
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     Layout model that represents a single 3D layout.
    /// </summary>
    public class Layout3D : Layout
    {
        public Layout3D(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, "Layout3D", identifier)
        {
        }
    }
}
