using Torverex.Base.Data;

namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 2 topology model to version 3 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater2To3 : VersionStepModelUpdater<PersistentSystemModel>
    {
        /// <remarks>The arguments are those its caller hands in; the step does not use them.</remarks>
        public PersistentSystemModelUpdater2To3(ISettingsContainer showSettingsContainer)
            : base(2)
        {
        }
    }
}
