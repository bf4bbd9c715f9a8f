using System.Collections.Generic;
using Torverex.Content.Model;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// Upgrades a version 2 content model to version 3 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentContentModelUpdater2To3 : VersionStepModelUpdater<PersistentContentModel>
    {
        /// <remarks>The arguments are those its caller hands in; the step does not use them.</remarks>
        public PersistentContentModelUpdater2To3(Torverex.Devices.Arrangement.LayoutModel layoutModel, IEnumerable<ContentObjectType> registeredTypes)
            : base(2)
        {
        }
    }
}
