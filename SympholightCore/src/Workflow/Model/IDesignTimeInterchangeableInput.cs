/*
 * Represents an input slot on a design-time block that holds either a property or a port, as
 * InterchangeableInputType records. The current content and its type each raise a change event.
 */
namespace SympholightCore.Workflow.Model
{
    using System;
    using Descriptors;
    using Torverex.Contracts.Internal.EventArgs;
    using log4net;
    using Persistence;

    public interface IDesignTimeInterchangeableInput
    {
        event EventHandler<ValueChangedEventArgs<InterchangeableInputType>> CurrentContentTypeChanged;
        event EventHandler<ValueChangedEventArgs<IInterchangeableInputContent>> CurrentContentChanged;

        string Identifier { get; }
        
        string Displayname { get; }
        
        /// <summary>
        /// Gets the descriptor that was used to create this input.
        /// </summary>
        InterchangeableInputDescriptor InputDescriptor { get; }

        IInterchangeableInputContent CurrentContent { get; }

        InterchangeableInputType CurrentContentType { get; set; }

        IDesignTimeBlock Owner { get; }

        /// <summary>
        /// Swaps in new content and returns an IInterchangeableInputContent.
        /// </summary>
        IInterchangeableInputContent ChangeContent(IInterchangeableInputContent newContent);

        /// <summary>
        /// The persisted input carries a type plus a property or port.
        /// </summary>
        bool LoadPersistentInput(IPersistentWorkflowInterchangeableInput source, IDesignTimeBlock owner, ILog logTarget = null);
    }
}
