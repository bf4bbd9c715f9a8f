/*
 * Follows the show-loading lifecycle for the design-time workflow model. PrepareModelChange sets
 * the model's NewShowIsLoading flag and raises ShowInitializing. Resynchronize clears that flag,
 * makes sure at least one tab exists, then raises ShowInitialized and returns true. The other
 * hooks do nothing, and PrepareSaveToStream always returns true.
 */
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Engine;
using System;

namespace SympholightCore.Workflow.Model
{
    internal class WorkflowModelObserver : IModelObserver
    {
        private readonly IDesignTimeWorkflowModel _designTimeWorkflowModel;
        private readonly WorkflowScheduler _scheduler;

        public WorkflowModelObserver(IDesignTimeWorkflowModel designTimeWorkflowModel, WorkflowScheduler scheduler)
        {
            _designTimeWorkflowModel = designTimeWorkflowModel;
            _scheduler = scheduler;
        }

        public event EventHandler? ShowInitializing;

        public event EventHandler? ShowInitialized;

        public void BeforePrepareModelChange()
        {
        }

        public void PrepareModelChange()
        {
            
            _designTimeWorkflowModel.NewShowIsLoading = true;
            ShowInitializing?.Invoke(this, EventArgs.Empty);
        }

        public bool Resynchronize()
        {
            _designTimeWorkflowModel.NewShowIsLoading = false;
            // If the loaded show has no tabs, a default tab named "Tab 1" is created. It is then
            // looked up by that same name and made the current tab, so the model always has a
            // current tab after loading.
            if (_designTimeWorkflowModel.TabList.Count == 0)
            {
                _designTimeWorkflowModel.CreateTab("Tab 1");

                _designTimeWorkflowModel.CurrentTab = _designTimeWorkflowModel.GetTab("Tab 1");
            }

            ShowInitialized?.Invoke(this, EventArgs.Empty);

            return true;
        }

        public bool PrepareSaveToStream()
        {
            return true;
        }

        public void NotifySaveToStreamCompleted()
        {
        }

        public void NotifyResynchronizeCompleted()
        {
        }
    }
}
