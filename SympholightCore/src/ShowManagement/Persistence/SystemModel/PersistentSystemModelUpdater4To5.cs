namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 4 topology model to version 5 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater4To5 : VersionStepModelUpdater<PersistentSystemModel>
    {
        public PersistentSystemModelUpdater4To5()
            : base(4)
        {
        }
    }
}
