namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 5 topology model to version 6 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater5To6 : VersionStepModelUpdater<PersistentSystemModel>
    {
        public PersistentSystemModelUpdater5To6()
            : base(5)
        {
        }
    }
}
