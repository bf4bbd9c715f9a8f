/*
 * A workflow tab with a fixed Guid and a renamable name that raises a change event.
 */
namespace SympholightCore.Workflow.Model
{
    using System;
    using Torverex.Contracts.Internal.EventArgs;

    public interface IWorkflowTabModel
    {
        event EventHandler<ValueChangedEventArgs<string>> TabNameChanged;

        string TabName { get; set; }

        Guid TabIdentifier { get; }
    }
}
