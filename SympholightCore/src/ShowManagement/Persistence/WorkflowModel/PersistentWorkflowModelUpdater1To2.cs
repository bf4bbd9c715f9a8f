namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Upgrades a version 1 workflow model to version 2 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater1To2 : VersionStepModelUpdater<PersistentWorkflowModel>
    {
        public PersistentWorkflowModelUpdater1To2()
            : base(1)
        {
        }
    }
}
