namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// Upgrades a version 5 content model to version 6 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentContentModelUpdater5To6 : VersionStepModelUpdater<PersistentContentModel>
    {
        public PersistentContentModelUpdater5To6()
            : base(5)
        {
        }
    }
}
