namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 3 topology model to version 4 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater3To4 : VersionStepModelUpdater<PersistentSystemModel>
    {
        public PersistentSystemModelUpdater3To4()
            : base(3)
        {
        }
    }
}
