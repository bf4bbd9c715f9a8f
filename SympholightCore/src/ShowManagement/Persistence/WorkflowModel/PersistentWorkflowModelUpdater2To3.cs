namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Upgrades a version 2 workflow model to version 3 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater2To3 : VersionStepModelUpdater<PersistentWorkflowModel>
    {
        public PersistentWorkflowModelUpdater2To3()
            : base(2)
        {
        }
    }
}
