namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 6 topology model to version 7 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater6To7 : VersionStepModelUpdater<PersistentSystemModel>
    {
        public PersistentSystemModelUpdater6To7()
            : base(6)
        {
        }
    }
}
