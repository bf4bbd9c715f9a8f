namespace SympholightCore.Workflow.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using Torverex.Contracts.Internal.Common;
    using Torverex.Contracts.Internal.EventArgs;
    using Torverex.Scripting.Compatibility;
    using log4net;
    using SympholightCore.Workflow.Persistence;

    /// <summary>
    /// The editable workflow: blocks, tabs, templates, signal flags, target instances and
    /// scheduling.
    /// </summary>
    public interface IDesignTimeWorkflowModel : IEditableModel
    {
        event NotifyCollectionChangedEventHandler TabListChanged;
        event NotifyCollectionChangedEventHandler TemplateEditListChanged;
        event NotifyCollectionChangedEventHandler TemplateListChanged;
        event NotifyCollectionChangedEventHandler ModelsListChanged;
        event NotifyCollectionChangedEventHandler SignalFlagListChanged;

        event EventHandler<TargetInstanceCollectionChangedEventArgs> TargetInstancesChanged;
        event EventHandler<TargetInstanceCollectionChangedEventArgs> UsedTargetInstancesChanged;
        event EventHandler<ValueEventArgs<IWorkflowTabModel>> CurrentTabChanged;
        event EventHandler<ListChangedEventArgs<IDesignTimeBlock>> BlocksChanged;
        event EventHandler<NotifyCollectionChangedEventArgs> SiblingsForTargetChanged;
        /// <summary>
        /// Raised before the model is cleared, while blocks are still reachable; ModelCleared
        /// follows.
        /// </summary>
        event EventHandler PreModelCleared;
        event EventHandler ModelCleared;
        /// <summary>
        /// Raised when EndSilentUpdate ends a silent update.
        /// </summary>
        event EventHandler SilentUpdateEnded;

        event EventHandler SchedulerIsActiveChanged;

        /// <summary>
        /// Set while a new show is being loaded.
        /// </summary>
        bool NewShowIsLoading { get; set; }

        ILog Log { get; }

        /// <summary>
        /// Separate log used for notices shown to the user, apart from Log.
        /// </summary>
        ILog Notify { get; }

        IWorkflowTabModel CurrentTab { get; set; }

        ReadOnlyCollection<IWorkflowTabModel> TabList { get; }

        ReadOnlyCollection<WorkflowTemplateModel> TemplateEditList { get; }

        /// <summary>
        /// Persisted templates keyed by template id.
        /// </summary>
        ReadOnlyDictionary<Guid, IPersistentWorkflowTemplate> TemplateList { get; }

        ReadOnlyCollection<Guid> CreatedTemplates { get; }

        /// <summary>
        /// Sub-models keyed by id; fill it through RegisterModel or CreateAndRegisterModel.
        /// </summary>
        ReadOnlyDictionary<Guid, IDesignTimeWorkflowModel> WorkflowModels { get; }

        /// <summary>
        /// Gets a readonly list of all blocks of the workflow model.
        /// </summary>
        ReadOnlyCollection<IDesignTimeBlock> Blocks { get; }

        ReadOnlyCollection<ISignalFlag> SignalFlags { get; }

        /// <summary>
        /// Gets a collection of usable block types.
        /// </summary>
        IEnumerable<IBlockType> BlockTypes { get; }

        IEnumerable<DesignTimeBlockFactory> BlockFactories { get; }

        /// <summary>
        /// Returns the block factory for each block type.
        /// </summary>
        ReadOnlyDictionary<IBlockType, DesignTimeBlockFactory> BlockDictionary { get; }

        /// <summary>
        /// Gets the blocks assigned to each target.
        /// </summary>
        ReadOnlyDictionary<string, List<IDesignTimeBlock>> SiblingsForTarget { get; }
        /// <summary>
        /// Target ids already in use, per block type.
        /// </summary>
        ReadOnlyDictionary<IBlockType, HashSet<string>> UsedTargetInstances { get; }
        /// <summary>
        /// Targets a block of each type may be bound to.
        /// </summary>
        ReadOnlyDictionary<IBlockType, List<TargetInstance>> AvailableTargetInstances { get; }

        /// <summary>
        /// Gets if the scheduler is active.
        /// </summary>
        bool SchedulerIsActive { get; }
        /// <summary>
        /// Gets whether or not the model is in a silent update mode.
        /// </summary>
        bool SilentUpdate { get; }

        bool IsModelLoading { get; }

        /// <summary>
        /// PauseScheduling and ResumeScheduling are called as a pair.
        /// </summary>
        void PauseScheduling();
        void ResumeScheduling();

        /// <summary>
        /// Creates a model without registering it; CreateAndRegisterModel also registers it under
        /// the id.
        /// </summary>
        IDesignTimeWorkflowModel CreateModel();

        IDesignTimeWorkflowModel CreateAndRegisterModel(Guid id);
        void RegisterModel(Guid id, IDesignTimeWorkflowModel model);
        /// <summary>
        /// Returns false if no model is registered under the id.
        /// </summary>
        bool UnregisterModel(Guid id);
        IDesignTimeWorkflowModel FindRegisteredModel(Guid id);

        IWorkflowTabModel CreateTab(string tabName);
        void RemoveTab(Guid tabId);
        /// <summary>
        /// Puts the tab at the given index in TabList.
        /// </summary>
        void InsertTabAt(int position, IWorkflowTabModel tab);
        IWorkflowTabModel GetTab(string name);
        IWorkflowTabModel GetTab(Guid id);

        WorkflowTemplateModel CreateTemplate(string templateName, Guid id);
        void CloseTemplate(Guid templateId);
        /// <summary>
        /// Closes editing of one placed template instance, not of the template definition.
        /// </summary>
        void CloseTemplateInstance(Guid templateBlockId);
        void OpenTemplateForEditing(Guid templateBlockId);
        void OpenTemplateInstanceForEditing(Guid templateBlockId);

        void AddTemplate(Guid templateId, IPersistentWorkflowTemplate template);
        void RemoveTemplate(Guid templateId);
        /// <summary>
        /// Unlike AddTemplate, replaces any template already stored under the id.
        /// </summary>
        void AddOrReplaceTemplate(Guid templateId, IPersistentWorkflowTemplate template);

        /// <summary>
        /// Tells whether two blocks belong to the same template.
        /// </summary>
        bool AreBlocksOnSameTemplate(IDesignTimeBlock firstBlock, IDesignTimeBlock secondBlock);
        bool IsBlockOnTemplate(IDesignTimeBlock block);

        ISignalFlag CreateSignalFlag(string name);
        bool RemoveSignalFlag(Guid id);
        ISignalFlag GetSignalFlag(Guid id);
        /// <summary>
        /// Adds a flag that already exists, for example one restored from a saved file.
        /// </summary>
        void AddSignalFlag(ISignalFlag flag);

        /// <summary>
        /// Registers a block factory with the workflow model
        /// </summary>
        void RegisterBlockFactory(DesignTimeBlockFactory factory);

        void AddTargetInstance(IBlockType blockType, TargetInstance targetInstance);
        /// <summary>
        /// Returns the removed instance.
        /// </summary>
        TargetInstance RemoveTargetInstance(IBlockType blockType, string targetId);
        void ClearAllTargetInstances(IBlockType blockType);

        /// <summary>
        /// Marks a target id as used for the block type; UsedTargetInstancesChanged reports the
        /// change.
        /// </summary>
        void UseTargetInstance(IBlockType blockType, string targetId);
        void UnuseTargetInstance(IBlockType blockType, string targetId);

        /// <summary>
        /// Creates a block inside the workflow.
        /// </summary>
        /// <param name="blockType">Block type to create</param>
        /// <param name="posX">X-coordinate of the new block</param>
        /// <param name="posY">Y-coordinate of the new block</param>
        /// <param name="tabView">The tab(view) the block is displayed on</param>
        /// <param name="targetId">The target instance the block is connected to.</param>
        /// <param name="blockId">The id of the new block.</param>
        /// <returns>Returns a new workflow block of the given type.</returns>
        IDesignTimeBlock CreateDesignTimeBlock(IBlockType blockType, double posX, double posY, Guid tabView, string targetId, Guid blockId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance);

        /// <summary>
        /// allowNonexistingTargets accepts target ids not listed in AvailableTargetInstances.
        /// </summary>
        bool CanCreateBlockForTarget(IBlockType blockType, string targetId, bool allowNonexistingTargets);

        /// <summary>
        /// Returns a block of the model by its block id. If not found, null is returned
        /// </summary>
        IDesignTimeBlock FindBlockByBlockId(Guid id);

        /// <summary>
        /// Returns a block of the model by its target id. If not found, null is returned
        /// </summary>
        /// <param name="targetId">The target id of the block to find</param>
        IDesignTimeBlock FindBlockByBlockTargetId(string targetId);

        /// <summary>
        /// Returns only the blocks of the given type.
        /// </summary>
        ReadOnlyCollection<IDesignTimeBlock> GetBlocksByType(IBlockType type);

        /// <summary>
        /// Removes a block of the workflow model.
        /// </summary>
        /// <param name="block">The block of the workflow to remove.</param>
        bool RemoveDesignTimeBlock(IDesignTimeBlock block);

        /// <summary>
        /// Removes several blocks in one call.
        /// </summary>
        bool RemoveDesignTimeBlocks(IList<IDesignTimeBlock> blocks);

        /// <summary>
        /// Starts a silent update; EndSilentUpdate ends it.
        /// </summary>
        void BeginSilentUpdate();

        /// <summary>
        /// Ends a silent update.
        /// </summary>
        bool EndSilentUpdate();

        /// <summary>
        /// Removes every connection of the block's ports, but keeps the block.
        /// </summary>
        void DeleteAllBlockConnections(IDesignTimeBlock block);
    }
}
