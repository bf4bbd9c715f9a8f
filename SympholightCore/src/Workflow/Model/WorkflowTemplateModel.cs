using Torverex.Base;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Blocks.Misc.Model;
using System;
using System.Linq;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Represents an individual template in a workflow.
    /// </summary>
    public sealed class WorkflowTemplateModel : WorkflowTabModel
    {

        /// <summary>
        /// Initializes an instance of the WorkflowTemplateModel class.
        /// </summary>
        /// <param name="model">The <see cref="IDesignTimeWorkflowModel"/> that owns the template.</param>
        /// <param name="templateName">The name of the template, it cannot be null or empty.</param>
        public WorkflowTemplateModel(IDesignTimeWorkflowModel model, string templateName) : base(templateName)
        {
            // Creates a new template block on this tab, with an empty target, at position zero and
            // with no schedule instance.
            this.TemplateBlock = (TemplateDesignTimeBlock)TemplateDesignTimeBlockFactory.Instance.CreateDesignTimeBlock(model, string.Empty,
                0, 0, Guid.Empty, TabIdentifier, WorkflowScheduleModes.Automatic, Guid.Empty);
        }

        /// <summary>
        /// Initializes an instance of the WorkflowTemplateModel class.
        /// </summary>
        /// <param name="model">The <see cref="IDesignTimeWorkflowModel"/> that owns the template.</param>
        /// <param name="templateName">The name of the template, it cannot be null or empty.</param>
        /// <param name="identifier">The guid that identifies to this template model</param>
        public WorkflowTemplateModel(IDesignTimeWorkflowModel model, string templateName, Guid identifier) : base(templateName, identifier)
        {
            this.TemplateBlock = (TemplateDesignTimeBlock)TemplateDesignTimeBlockFactory.Instance.CreateDesignTimeBlock(model, string.Empty,
                0, 0, Guid.Empty, TabIdentifier, WorkflowScheduleModes.Automatic, Guid.Empty);
        }

        /// <summary>
        /// Initializes an instance of the WorkflowTemplateModel class.
        /// </summary>
        /// <param name="templateBlock">The <see cref="IDesignTimeBlock"/> that was instanced from <see cref="Blocks.Misc.Model.TemplateDesignTimeBlock"/>.</param>
        public WorkflowTemplateModel(IDesignTimeBlock templateBlock) : base(templateBlock.DisplayName, templateBlock.Id)
        {
            this.TemplateBlock = (TemplateDesignTimeBlock)templateBlock;
        }

        /// <summary>
        /// The <see cref="Guid"/> that identifies to the template itself.
        /// </summary>
        public Guid TemplateId => TemplateBlock.TemplateId;

        /// <summary>
        /// The <see cref="Guid"/> that identifies to the instance of the <see cref="TemplateId"/> in a tab.
        /// </summary>
        public Guid TemplateBlockId => TemplateBlock.Id;

        /// <summary>
        /// The model if associated to this template.
        /// </summary>
        internal TemplateDesignTimeBlock TemplateBlock { get; }

        /// <summary>
        /// Version of of this template.
        /// </summary>
        public int Version { get { return TemplateBlock.Version; } set { TemplateBlock.Version = value; } }
    }
}
