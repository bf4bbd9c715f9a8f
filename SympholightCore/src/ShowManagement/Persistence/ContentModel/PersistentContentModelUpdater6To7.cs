namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// Upgrades a version 6 content model to version 7 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentContentModelUpdater6To7 : VersionStepModelUpdater<PersistentContentModel>
    {
        public PersistentContentModelUpdater6To7()
            : base(6)
        {
        }
    }
}
