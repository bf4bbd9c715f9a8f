/*
 * Two-dimensional repository layout that adds nothing to Layout. It only passes the fixed type
 * string "Layout2D" to the base constructor, which builds the Settings namespace and its
 * properties.
 */
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     Layout model that represents a single 2D layout.
    /// </summary>
    public class Layout2D : Layout
    {
        public Layout2D(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string identifier)
            : base(database, propertyFactory, propertySetFactory, repositoryIdentifier, "Layout2D", identifier)
        {
        }
    }
}
