/*
 * Holds the editable state of a workflow design: its blocks, the tabs and template edit views they
 * are shown on, signal flags, imported templates, child models registered by id, and the targets
 * blocks can bind to. Blocks are built by factories registered per block type and enter through
 * AddBlockInternal, which records their target in the used and sibling maps. Removal runs the
 * reverse path, dropping sibling and used entries, connections, owned flags and template tabs
 * before the block is destroyed. Between BeginSilentUpdate and EndSilentUpdate most change events
 * and dirty marking are suppressed, and EndSilentUpdate lets each block finish loading and removes
 * those that fail. Most mutations raise a matching event so views can follow.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Persistence;
using Torverex.Contracts.Internal.Common;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Central design-time model. Internal lists and dictionaries are exposed only through
    /// read-only wrappers created in the constructors, so outside code reads live contents but must
    /// change them through the methods here, which keep the maps consistent and raise the events.
    /// </summary>
    public sealed class DesignTimeWorkflowModel : IDesignTimeWorkflowModel, IEditableModel
    {
        /// <summary>
        /// Name given to the tab that RemoveTab creates when removing a tab leaves the tab list
        /// empty, so the model never stays without a tab after that call.
        /// </summary>
        public const string InitialTabName = "Tab 1";

        /// <summary>
        /// Model log.
        /// </summary>
        public ILog Log { get; } = LogManager.GetLogger("Log", "Workflow Designer");

        /// <summary>
        /// Notify log.
        /// </summary>
        public ILog Notify { get; } = LogManager.GetLogger("Notify", "Workflow Designer");

        /// <summary>
        /// Lazily created read-only view over _blocks, built on first access of Blocks and reused
        /// afterwards; it reflects later changes to _blocks because it wraps the list rather than
        /// copying it.
        /// </summary>
        private ReadOnlyCollection<IDesignTimeBlock> _blocksReadOnly;
        private ReadOnlyCollection<ISignalFlag> _signalFlagsReadOnly;
        /// <summary>
        /// Backing field of CurrentTab; may be null after Clear or when the last current tab is
        /// removed.
        /// </summary>
        private IWorkflowTabModel _currentTab;

        /// <summary>
        /// Optional scheduler; every scheduler member here checks it for null, so a model without
        /// one simply reports inactive and ignores pause and resume.
        /// </summary>
        private WorkflowScheduler _scheduler;

        /// <summary>
        /// Backing field of IsDirty. Reset writes it directly so that clearing the flag there
        /// raises no IsDirtyChanged event.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Microsecond timestamp of this model's last change, also folded into the shared maximum
        /// kept by EditableModelCommon.
        /// </summary>
        private long _lastChange;

        /// <summary>
        /// Block registry: identifier = block factory
        /// </summary>
        private readonly Dictionary<IBlockType, DesignTimeBlockFactory> _blockRegistry = new Dictionary<IBlockType, DesignTimeBlockFactory>(new CompareBlockType());

        /// <summary>
        /// Target id class keys
        /// </summary>
        private readonly Dictionary<IBlockType, HashSet<String>> _usedTargetInstances = new Dictionary<IBlockType, HashSet<String>>();

        /// <summary>
        /// Target id class keys
        /// </summary>
        private readonly Dictionary<IBlockType, List<TargetInstance>> _availableTargetInstances = new Dictionary<IBlockType, List<TargetInstance>>();

        /// <summary>
        /// Every block of this model in insertion order. Templates' own blocks live here too,
        /// distinguished only by their ShowTab id.
        /// </summary>
        private readonly List<IDesignTimeBlock> _blocks = new List<IDesignTimeBlock>();

        /// <summary>
        /// Signal flags of the model; ids are expected to be unique, and AddSignalFlag replaces an
        /// entry with the same id instead of adding a second one.
        /// </summary>
        private readonly List<ISignalFlag> _signalFlags = new List<ISignalFlag>();

        /// <summary>
        /// Target id to the blocks bound to it. Only blocks added with a non-empty target id appear
        /// here; removing a block takes it out of its list but leaves the key, even with an empty
        /// list, until Clear.
        /// </summary>
        private readonly Dictionary<string, List<IDesignTimeBlock>> _siblingsForTargetInternal = new Dictionary<string, List<IDesignTimeBlock>>();

        private readonly List<IWorkflowTabModel> _tabList = new List<IWorkflowTabModel>();
        /// <summary>
        /// Templates currently open for editing; each entry also acts as a tab, which is why
        /// GetTab(Guid) searches it after the ordinary tabs.
        /// </summary>
        private readonly List<WorkflowTemplateModel> _templateEditList = new List<WorkflowTemplateModel>();
        /// <summary>
        /// Ids of template blocks that were added to this model through AddBlockInternal. Used to
        /// decide whether a block's ShowTab points at a template.
        /// </summary>
        private readonly List<Guid> _createdTemplates = new List<Guid>();
        /// <summary>
        /// Imported templates keyed by id; AddTemplate refuses an id already present,
        /// AddOrReplaceTemplate overwrites it.
        /// </summary>
        private readonly Dictionary<Guid, IPersistentWorkflowTemplate> _templateList = new Dictionary<Guid, IPersistentWorkflowTemplate>();

        /// <summary>
        /// Child models registered by id. Clear empties this map and then clears each former child.
        /// </summary>
        private readonly Dictionary<Guid, IDesignTimeWorkflowModel> _workflowModels = new Dictionary<Guid, IDesignTimeWorkflowModel>();

        /// <summary>
        /// With this property the loading progress can show that creating a view automatically indicates that the workflow has been loaded.
        /// </summary>
        public bool NewShowIsLoading { get; set; }


        /// <summary>
        /// Every public collection is a read-only wrapper over a private field, created once here.
        /// Since the fields are readonly and only ever cleared or mutated, the wrappers stay valid
        /// for the model's whole life.
        /// </summary>
        public DesignTimeWorkflowModel()
        {
            BlockDictionary = new ReadOnlyDictionary<IBlockType, DesignTimeBlockFactory>(_blockRegistry);
            TabList = new ReadOnlyCollection<IWorkflowTabModel>(_tabList);
            TemplateEditList = new ReadOnlyCollection<WorkflowTemplateModel>(_templateEditList);
            TemplateList = new ReadOnlyDictionary<Guid, IPersistentWorkflowTemplate>(_templateList);
            CreatedTemplates = new ReadOnlyCollection<Guid>(_createdTemplates);
            WorkflowModels = new ReadOnlyDictionary<Guid, IDesignTimeWorkflowModel>(_workflowModels);
            UsedTargetInstances = new ReadOnlyDictionary<IBlockType, HashSet<string>>(_usedTargetInstances);
            AvailableTargetInstances = new ReadOnlyDictionary<IBlockType, List<TargetInstance>>(_availableTargetInstances);
            SiblingsForTarget = new ReadOnlyDictionary<string, List<IDesignTimeBlock>>(_siblingsForTargetInternal);
        }

        /// <summary>
        /// Builds a model that starts with its own copy of the other model's factory registry and
        /// nothing else: blocks, tabs, templates, flags, target maps and child models all begin
        /// empty through the field initializers. Used by CreateModel and CreateAndRegisterModel.
        /// </summary>
        private DesignTimeWorkflowModel(DesignTimeWorkflowModel other)
        {
            // A new dictionary is made so that registering factories on the copy does not change
            // the source model's registry; the factory objects themselves are shared.
            _blockRegistry = new Dictionary<IBlockType, DesignTimeBlockFactory>(other._blockRegistry);
            BlockDictionary = new ReadOnlyDictionary<IBlockType, DesignTimeBlockFactory>(_blockRegistry);
            TabList = new ReadOnlyCollection<IWorkflowTabModel>(_tabList);
            TemplateEditList = new ReadOnlyCollection<WorkflowTemplateModel>(_templateEditList);
            TemplateList = new ReadOnlyDictionary<Guid, IPersistentWorkflowTemplate>(_templateList);
            CreatedTemplates = new ReadOnlyCollection<Guid>(_createdTemplates);
            WorkflowModels = new ReadOnlyDictionary<Guid, IDesignTimeWorkflowModel>(_workflowModels);
            UsedTargetInstances = new ReadOnlyDictionary<IBlockType, HashSet<string>>(_usedTargetInstances);
            AvailableTargetInstances = new ReadOnlyDictionary<IBlockType, List<TargetInstance>>(_availableTargetInstances);
            SiblingsForTarget = new ReadOnlyDictionary<string, List<IDesignTimeBlock>>(_siblingsForTargetInternal);
        }


        /// <summary>
        /// Event that is fired when the TabList gets changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler TabListChanged;

        /// <summary>
        /// Event that is fired when the TemplateEditList gets changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler TemplateEditListChanged;


        /// <summary>
        /// Raised by AddTemplate, RemoveTemplate and AddOrReplaceTemplate; unlike most list events
        /// it is not held back during a silent update.
        /// </summary>
        public event NotifyCollectionChangedEventHandler TemplateListChanged;

        /// <summary>
        /// Event that is fired when the ModelsList gets changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ModelsListChanged;

        /// <summary>
        /// Event that is fired when the SignalFlagList gets changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler SignalFlagListChanged;

        /// <summary>
        /// Reports additions and removals in the available target instances for one block type;
        /// suppressed during silent update.
        /// </summary>
        public event EventHandler<TargetInstanceCollectionChangedEventArgs> TargetInstancesChanged;

        /// <summary>
        /// Reports changes to the used target id sets; raised even during silent update, and by
        /// Clear with a Reset action and a null block type.
        /// </summary>
        public event EventHandler<TargetInstanceCollectionChangedEventArgs> UsedTargetInstancesChanged;

        /// <summary>
        /// Event that is fired when the Current Tab gets changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<IWorkflowTabModel>> CurrentTabChanged;

        /// <summary>
        /// Event that is fired when the Blocks List gets changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<IDesignTimeBlock>> BlocksChanged;

        /// <summary>
        /// Event that is fired when the SiblingsForTargets gets changed.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> SiblingsForTargetChanged;

        /// <summary>
        /// Event that is fired before the Model is cleared.
        /// </summary>
        public event EventHandler PreModelCleared;

        /// <summary>
        /// Event that is fired after the Model is cleared.
        /// </summary>
        public event EventHandler ModelCleared;

        /// <summary>
        /// Event that is fired when the Model silent update ends.
        /// </summary>
        public event EventHandler SilentUpdateEnded;

        /// <summary>
        /// Event that is fired when the IsDirty property is set.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Event that is fired when the scheduler IsActive property is changed.
        /// </summary>
        public event EventHandler SchedulerIsActiveChanged;


        /// <summary>
        /// Does nothing when no scheduler is attached.
        /// </summary>
        public void PauseScheduling()
        {
            _scheduler?.Pause();
        }

        public void ResumeScheduling()
        {
            _scheduler?.Resume();
        }


        /// <summary>
        /// Detaches the CurrentTabChanged and TemplateEditListChanged subscribers first, so the
        /// clearing below raises neither to them, then empties the model and finally forgets all
        /// registered factories. After Reset, factories must be registered again before
        /// CreateDesignTimeBlock can build anything.
        /// </summary>
        public void Reset()
        {
            CurrentTabChanged = null;
            TemplateEditListChanged = null;

            Clear();
            // Written to the field rather than the property so no IsDirtyChanged event fires and
            // LastChange is kept.
            _isDirty = false;

            _blockRegistry.Clear();
        }


        /// <summary>
        /// Empties blocks, flags, used targets, siblings, tabs, open templates and child models.
        /// Available target instances, the imported template list, created template ids and the
        /// factory registry survive. PreModelCleared fires before anything changes so listeners can
        /// still read the full model; ModelCleared fires last and only outside a silent update.
        /// </summary>
        public void Clear()
        {
            var evt = PreModelCleared;
            if (evt != null)
            {
                evt(this, EventArgs.Empty);
            }

            // A copy is taken because _blocks is emptied next but each block still has to be
            // announced as removed and then destroyed.
            List<IDesignTimeBlock> blocksOfModel = new List<IDesignTimeBlock>(_blocks);

            _blocks.Clear();
            _usedTargetInstances.Clear();
            _siblingsForTargetInternal.Clear();
            _signalFlags.Clear();

            // The flags are already gone; listeners get a single Reset instead of one Remove per
            // flag.
            if (!SilentUpdate)
            {
                var signalFlagsListChangedHandler = SignalFlagListChanged;
                if (signalFlagsListChangedHandler != null)
                {
                    signalFlagsListChangedHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }

            // The block must be known until is destroyed otherwise occurs problems with auto connections.
            FireBlocksChanged(blocksOfModel, null, ListAction.Removed);

            // Destroy runs only after the removal event, matching the order used by
            // RemoveDesignTimeBlock.
            for (int i = 0; i < blocksOfModel.Count; i++)
            {
                ((DesignTimeBlock)blocksOfModel[i]).Destroy();
            }

            // The map is copied and emptied before the children are cleared, so a child clearing
            // itself sees an empty registry here; no ModelsListChanged event is raised for these
            // removals.
            List<IDesignTimeWorkflowModel> sceneModels = new List<IDesignTimeWorkflowModel>(_workflowModels.Values);

            _workflowModels.Clear();
            for (int i = 0; i < sceneModels.Count; i++)
            {
                sceneModels[i].Clear();
            }

            // Raised regardless of SilentUpdate, with a null block type to mean every type.
            OnUsedTargetInstancesChanged(new TargetInstanceCollectionChangedEventArgs(null, NotifyCollectionChangedAction.Reset));

            // Snapshots let the Remove events below carry the tabs and templates that were open,
            // after the lists have been emptied.
            List<IWorkflowTabModel> currentTabList = new List<IWorkflowTabModel>(_tabList);
            List<WorkflowTemplateModel> currentOpenTemplateList = new List<WorkflowTemplateModel>(_templateEditList);

            _tabList.Clear();
            _templateEditList.Clear();
            _currentTab = null;

            if (!SilentUpdate)
            {
                var tabListChanged = TabListChanged;
                if (tabListChanged != null)
                {
                    tabListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, currentTabList));
                }

                var templateListChanged = TemplateEditListChanged;
                if (templateListChanged != null)
                {
                    templateListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, currentOpenTemplateList));
                }

                var clearedHandler = ModelCleared;
                if (clearedHandler != null)
                {
                    clearedHandler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns an unregistered model that shares this model's factories through a copied
        /// registry; see the private constructor for what it starts with.
        /// </summary>
        public IDesignTimeWorkflowModel CreateModel()
        {
            return new DesignTimeWorkflowModel(this);
        }

        /// <summary>
        /// Creates a child model like CreateModel and stores it under id. Dictionary.Add throws on
        /// an id that is already registered, in which case the model is discarded and no event
        /// fires.
        /// </summary>
        public IDesignTimeWorkflowModel CreateAndRegisterModel(Guid id)
        {
            IDesignTimeWorkflowModel model = new DesignTimeWorkflowModel(this);

            _workflowModels.Add(id, model);

            var handler = ModelsListChanged;
            handler?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IDesignTimeWorkflowModel>{model}));

            return model;
        }

        /// <summary>
        /// Stores an existing model under id; a duplicate id throws before ModelsListChanged is
        /// raised.
        /// </summary>
        public void RegisterModel(Guid id, IDesignTimeWorkflowModel model)
        {
            _workflowModels.Add(id, model);

            var handler = ModelsListChanged;
            handler?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IDesignTimeWorkflowModel> { model }));
        }

        /// <summary>
        /// Returns false and raises nothing when id is unknown; otherwise removes the entry and
        /// announces the removed model.
        /// </summary>
        public bool UnregisterModel(Guid id)
        {
            bool result = false;

            IDesignTimeWorkflowModel model;
            if (_workflowModels.TryGetValue(id, out model))
            {
                result = _workflowModels.Remove(id);

                var handler = ModelsListChanged;
                handler?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<IDesignTimeWorkflowModel> { model }));
            }

            return result;
        }

        /// <summary>
        /// Returns null when no model is registered under id.
        /// </summary>
        public IDesignTimeWorkflowModel FindRegisteredModel(Guid id)
        {
            IDesignTimeWorkflowModel result;
            _workflowModels.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// The lastChange property
        /// </summary>
        public long LastChange
        {
            get => _lastChange;
            set
            {
                _lastChange = value;
                EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
            }
        }

        /// <summary>
        /// Set by EndSilentUpdate to record whether loading had to remove blocks that failed to
        /// finish loading.
        /// </summary>
        public bool ModifiedDuringLoad { get; set; }

        /// <summary>
        /// Gets or sets a bool value that is true when at least a field of the model has been changed between its creation and the last save operation. 
        /// When set to True, LastChange is updated to current time stamp in order to record the modification date and time.
        /// </summary>
        /// <remarks>
        /// Setting this property invokes the IsDirtyChanged event.
        /// </remarks>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (value)
                {
                    LastChange = HighResolutionCounter.ClockMicroseconds;
                }                        
                _isDirty = value;
                // Raised on every assignment, including one that does not change the value.
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Creates a tab and adds it at the end of the tablist.
        /// </summary>
        public IWorkflowTabModel CreateTab(string tabName)
        {
            // Update TabList.
            IWorkflowTabModel newTab = new WorkflowTabModel(tabName);
            // Tab names are not checked for uniqueness; when names repeat, GetTab(string) returns
            // the first one in list order.
            _tabList.Add(newTab);

            if (!SilentUpdate)
            {
                IsDirty = true;

                // The event is fired manually because NotifyCollectionChanged calls the 
                // event handlers in an unpredictable order that can cause incorrect behaviors.
                // The event is fired only if silent update is off for better 
                // performance reason when open a workflow.
                var evt = TabListChanged;
                if (evt != null)
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IWorkflowTabModel> { newTab }));
                }
            }

            // Return the new tab object.
            return newTab;
        }

        /// <summary>
        /// Removes the tab with the given id and every block shown on it. If the id is unknown
        /// nothing is removed, but the final check still runs, so an empty tab list gets a fresh
        /// tab either way.
        /// </summary>
        public void RemoveTab(Guid tabId)
        {
            int index = -1;
            for (int i = 0; i < _tabList.Count; i++)
            {
                if (_tabList[i].TabIdentifier == tabId)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                // Keep old reference.
                IWorkflowTabModel tab = _tabList[index];

                // Remove blocks associated with the tab.
                List<IDesignTimeBlock> blocksToRemove = new List<IDesignTimeBlock>();
                // Blocks are collected first because RemoveDesignTimeBlock removes from _blocks,
                // which would shift indices in a loop over _blocks itself.
                for (int i = 0; i < _blocks.Count; i++)
                {
                    if (_blocks[i].ShowTab == tab.TabIdentifier)
                    {
                        blocksToRemove.Add(_blocks[i]);
                    }
                }

                for (int i = 0; i < blocksToRemove.Count; i++)
                {
                    // Each removal goes through the full single-block path, raising its own
                    // sibling and BlocksChanged events.
                    RemoveDesignTimeBlock(blocksToRemove[i]);
                }

                _tabList.RemoveAt(index);

                // When the current tab is removed, the first remaining tab becomes current, or
                // null if none is left; the new tab created below is not made current here.
                if (ReferenceEquals(tab, CurrentTab))
                {
                    CurrentTab = _tabList.Count > 0 ? _tabList[0] : null;
                }

                if (!SilentUpdate)
                {
                    IsDirty = true;

                    // The event is fired manually because NotifyCollectionChanged calls the 
                    // event handlers in an unpredictable order that can cause incorrect behaviors.
                    // The event is fired only if silent update is off for better 
                    // performance reason when open a workflow.
                    var evt = TabListChanged;
                    if (evt != null)
                    {
                        evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<IWorkflowTabModel> { tab }));
                    }
                }
            }

            // Keeps at least one tab in the model after a removal.
            if (_tabList.Count == 0)
            {
                CreateTab(InitialTabName);
            }
        }

        /// <summary>
        /// Inserts an existing tab without checking whether it is already in the list. A position
        /// past the end appends: with three tabs, position 7 puts the tab at index 3. A negative
        /// position or a null tab throws before anything changes.
        /// </summary>
        public void InsertTabAt(int position, IWorkflowTabModel tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }

            if (position < 0)
            {
                throw new ArgumentOutOfRangeException("position");
            }

            if (position >= _tabList.Count)
            {
                _tabList.Add(tab);
            }
            else
            {
                _tabList.Insert(position, tab);
            }

            if (!SilentUpdate)
            {
                IsDirty = true;

                // The event is fired manually because NotifyCollectionChanged calls the 
                // event handlers in an unpredictable order that can cause incorrect behaviors.
                // The event is fired only if silent update is off for better 
                // performance reason when open a workflow.
                var evt = TabListChanged;
                if (evt != null)
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IWorkflowTabModel> { tab }));
                }
            }
        }    

        /// <summary>
        /// Exact, case-sensitive name match against ordinary tabs only; open templates are not
        /// searched. Returns null when no tab matches.
        /// </summary>
        public IWorkflowTabModel GetTab(string name)
        {
            IWorkflowTabModel tab = null;
            for (int i = 0; i < _tabList.Count; i++)
            {
                if (_tabList[i].TabName == name)
                {
                    tab = _tabList[i];
                    break;
                }
            }

            return tab;
        }

        /// <summary>
        /// Searches ordinary tabs first, then open templates, since templates being edited are tabs
        /// too. Returns null when neither has the id.
        /// </summary>
        public IWorkflowTabModel GetTab(Guid id)
        {
            IWorkflowTabModel tab = null;
            for (int i = 0; i < _tabList.Count; i++)
            {
                if (_tabList[i].TabIdentifier == id)
                {
                    tab = _tabList[i];
                    break;
                }
            }

            if (tab == null)
            {
                for (int i = 0; i < _templateEditList.Count; i++)
                {
                    if (_templateEditList[i].TabIdentifier == id)
                    {
                        tab = _templateEditList[i];
                        break;
                    }
                }
            }

            return tab;
        }

        /// <summary>
        /// Creates a new template, opens it for editing and makes it current. Its template block
        /// goes through AddBlockInternal with a null target, which records the block id in the
        /// created templates and marks the model dirty even during a silent update.
        /// </summary>
        public WorkflowTemplateModel CreateTemplate(string templateName, Guid id)
        {
            WorkflowTemplateModel newTemplate = new WorkflowTemplateModel(this, templateName, id);
            _templateEditList.Add(newTemplate);
            AddBlockInternal(TemplateBlock.Type, null, newTemplate.TemplateBlock);

            CurrentTab = newTemplate;

            if (!SilentUpdate)
            {
                IsDirty = true;

                // The event is fired manually because NotifyCollectionChanged calls the 
                // event handlers in an unpredictable order that can cause incorrect behaviors.
                // The event is fired only if silent update is off for better 
                // performance reason when open a workflow.
                var evt = TemplateEditListChanged;
                if (evt != null)
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<WorkflowTemplateModel> { newTemplate }));
                }
            }

            return newTemplate;
        }

        /// <summary>
        /// Closes the open template whose template block has templateId, deleting every block shown
        /// on it and the template block itself. Only the first matching entry is handled; an
        /// unknown id does nothing.
        /// </summary>
        public void CloseTemplate(Guid templateId)
        {
            for (int i = 0; i < _templateEditList.Count; i++)
            {
                TemplateDesignTimeBlock templateBlock = _templateEditList[i].TemplateBlock;

                if (templateBlock.Id == templateId)
                {
                    // Walks _blocks from the end because each RemoveDesignTimeBlock call shrinks
                    // the list; a forward loop would skip the block that slides into the freed
                    // slot.
                    for (int j = _blocks.Count - 1; j >= 0; --j)
                    {
                        if (_blocks[j].ShowTab == templateBlock.Id)
                        {
                            RemoveDesignTimeBlock(_blocks[j]);
                        }
                    }

                    WorkflowTemplateModel tab = _templateEditList[i];
                    // The edit entry is taken out before its template block is removed, so the
                    // edit-list pass inside RemoveDesignTimeBlock cannot find it again; that pass
                    // still drops the block id from the created templates.
                    _templateEditList.RemoveAt(i);

                    RemoveDesignTimeBlock(templateBlock);

                    // Raised even during a silent update.
                    var evt = TemplateEditListChanged;
                    if (evt != null)
                    {
                        evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<WorkflowTemplateModel> { tab }));
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Closes only the edit view of a template instance; the template block and the blocks on
        /// it stay in the model. Does nothing unless templateBlockId names a
        /// TemplateDesignTimeBlock of this model that has an open edit entry.
        /// </summary>
        public void CloseTemplateInstance(Guid templateBlockId)
        {
            IDesignTimeBlock designTimeBlock = FindBlockByBlockId(templateBlockId);
            TemplateDesignTimeBlock templateDesignTimeBlock = designTimeBlock as TemplateDesignTimeBlock;
            if (templateDesignTimeBlock != null)
            {
                for (int i = 0; i < _templateEditList.Count; i++)
                {
                    if (_templateEditList[i].TemplateBlockId == templateBlockId)
                    {
                        WorkflowTemplateModel tab = _templateEditList[i];
                        _templateEditList.RemoveAt(i);

                        var evt = TemplateEditListChanged;
                        if (evt != null)
                        {
                            evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<WorkflowTemplateModel> { tab }));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Always adds a new edit view for the template block, even if one for the same block is
        /// already open; OpenTemplateInstanceForEditing is the variant that reuses an open one.
        /// </summary>
        public void OpenTemplateForEditing(Guid templateBlockId)
        {
            IDesignTimeBlock designTimeBlock = FindBlockByBlockId(templateBlockId);
            TemplateDesignTimeBlock templateDesignTimeBlock = designTimeBlock as TemplateDesignTimeBlock;
            if (templateDesignTimeBlock != null)
            {
                AddTemplateToEditList(new WorkflowTemplateModel(templateDesignTimeBlock));
            }
        }

        /// <summary>
        /// Switches to an already open edit view for this template block when one exists, and
        /// creates one only otherwise. Non-template or unknown ids are ignored.
        /// </summary>
        public void OpenTemplateInstanceForEditing(Guid templateBlockId)
        {
            IDesignTimeBlock designTimeBlock = FindBlockByBlockId(templateBlockId);
            TemplateDesignTimeBlock templateDesignTimeBlock = designTimeBlock as TemplateDesignTimeBlock;
            if (templateDesignTimeBlock != null)
            {
                bool foundInOpenTemplateList = false;
                for (int i = 0; i < _templateEditList.Count; i++)
                {
                    if (_templateEditList[i].TemplateBlockId == templateBlockId)
                    {
                        CurrentTab = _templateEditList[i];
                        foundInOpenTemplateList = true;
                        break;
                    }
                }

                if (!foundInOpenTemplateList)
                {
                    AddTemplateToEditList(new WorkflowTemplateModel(templateDesignTimeBlock));
                }
            }
        }

        /// <summary>
        /// Adds a new template to the template list and invokes TemplateListChanged event.
        /// </summary>
        /// <param name="templateId"></param>
        /// <param name="template"></param>
        public void AddTemplate(Guid templateId, IPersistentWorkflowTemplate template)
        {
            // A second import under the same id is refused with a warning and the loaded template
            // is kept unchanged.
            if (_templateList.ContainsKey(templateId))
            {
                Log.Warn("The template " + template.Name + " could not be imported because its already loaded once. Please delete the template from your hard drive and import it again if neccesary.");
                return;
            }

            _templateList.Add(templateId, template);

            var evt = TemplateListChanged;
            if (evt != null)
            {
                evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IPersistentWorkflowTemplate> { template }));
            }
        }

        /// <summary>
        /// Raises TemplateListChanged only when the id was present.
        /// </summary>
        public void RemoveTemplate(Guid templateId)
        {
            IPersistentWorkflowTemplate template;
            if (_templateList.TryGetValue(templateId, out template))
            {
                _templateList.Remove(templateId);

                var evt = TemplateListChanged;
                if (evt != null)
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<IPersistentWorkflowTemplate> { template }));
                }
            }
        }

        /// <summary>
        /// Adds a template to the template list or replaces the existing one and invokes TemplateListChanged.
        /// </summary>
        /// <param name="templateId"></param>
        public void AddOrReplaceTemplate(Guid templateId, IPersistentWorkflowTemplate template)
        {
            // The old value is read before the write so that a Replace event can carry both the
            // new and the replaced template; a new id produces an Add event instead.
            IPersistentWorkflowTemplate oldTemplate;
            bool templateExists = _templateList.TryGetValue(templateId, out oldTemplate);

            _templateList[templateId] = template;

            var evt = TemplateListChanged;
            if (evt != null)
            {
                if (templateExists)
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<IPersistentWorkflowTemplate> { template }, new List<IPersistentWorkflowTemplate> { oldTemplate }));
                }
                else
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IPersistentWorkflowTemplate> { template }));
                }
            }
        }

        /// <summary>
        /// Returns if differents blocks are on the same template instance.
        /// </summary>
        /// <param name="firstBlock"></param>
        /// <param name="secondBlock"></param>
        public bool AreBlocksOnSameTemplate(IDesignTimeBlock firstBlock, IDesignTimeBlock secondBlock)
        {
            bool result = false;

            if (firstBlock != null)
            {
                if (TemplateList.ContainsKey(firstBlock.ShowTab) ||
                    CreatedTemplates.Contains(firstBlock.ShowTab))
                {
                    if (secondBlock != null)
                    {
                        result = firstBlock.ShowTab == secondBlock.ShowTab;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns if block is on a template instance.
        /// </summary>
        public bool IsBlockOnTemplate(IDesignTimeBlock block)
        {
            return CreatedTemplates.Contains(block.ShowTab);
        }


        /// <summary>
        /// The new flag is bound to this model and appended; the dirty flag and the Add event
        /// follow only outside a silent update.
        /// </summary>
        public ISignalFlag CreateSignalFlag(string name)
        {
            ISignalFlag newFlag = new SignalFlag(this, name);
            _signalFlags.Add(newFlag);

            if (!SilentUpdate)
            {
                IsDirty = true;

                // The event is fired manually because NotifyCollectionChanged calls the 
                // event handlers in an unpredictable order that can cause incorrect behaviors.
                // The event is fired only if silent update is off for better 
                // performance reason when open a workflow.
                var evt = SignalFlagListChanged;
                if (evt != null)
                {
                    evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<ISignalFlag> { newFlag }));
                }
            }

            return newFlag;
        }

        /// <summary>
        /// Removes a signal flag by its identifier. Returns if the flag exists and was deleted.
        /// </summary>
        public bool RemoveSignalFlag(Guid id)
        {
            bool result = false;
            for (int i = 0; i < _signalFlags.Count; i++)
            {
                ISignalFlag flag = _signalFlags[i];
                if (flag.Id == id)
                {
                    _signalFlags.RemoveAt(i);
                    flag.Delete();
                    result = true;

                    if (!SilentUpdate)
                    {
                        IsDirty = true;

                        // The event is fired manually because NotifyCollectionChanged calls the 
                        // event handlers in an unpredictable order that can cause incorrect behaviors.
                        // The event is fired only if silent update is off for better 
                        // performance reason when open a workflow.
                        var evt = SignalFlagListChanged;
                        if (evt != null)
                        {
                            evt(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<ISignalFlag> { flag }));
                        }
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the signal flag associated with the given id. Returns null if not found.
        /// </summary>
        public ISignalFlag GetSignalFlag(Guid id)
        {
            ISignalFlag flag = null;
            for (int i = 0; i < _signalFlags.Count; i++)
            {
                if (_signalFlags[i].Id == id)
                {
                    flag = _signalFlags[i];
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// Adds the flag or replaces the one with the same id in place, keeping its position. It
        /// raises no event and leaves IsDirty as it is.
        /// </summary>
        public void AddSignalFlag(ISignalFlag flag)
        {
            bool found = false;
            for (int i = 0; i < _signalFlags.Count; i++)
            {
                if (_signalFlags[i].Id == flag.Id)
                {
                    _signalFlags[i] = flag;
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                _signalFlags.Add(flag);
            }
        }

        /// <summary>
        /// Adds the given factory to the block registry. Throws exception when factory is null or already registered.
        /// </summary>
        public void RegisterBlockFactory(DesignTimeBlockFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            if (_blockRegistry.ContainsKey(factory.ManufacturedType))
            {
                throw new ArgumentException(@"The given factory is already registered.", factory.ManufacturedType.Identifier);
            }

            _blockRegistry.Add(factory.ManufacturedType, factory);
        }

        /// <summary>
        /// Records that a target exists for a block type, then binds it to the first block in list
        /// order that is waiting for a valid target. A block qualifies when its target id equals
        /// the instance id or, failing that, when it has the same block type and a matching
        /// non-empty hardware id, in which case the block is repointed to this instance. At most
        /// one block is updated per call.
        /// </summary>
        public void AddTargetInstance(IBlockType blockType, TargetInstance targetInstance)
        {
            List<TargetInstance> instances;

            if (!_availableTargetInstances.TryGetValue(blockType, out instances))
            {
                // First instance for this type creates its list.
                instances = new List<TargetInstance> { targetInstance };
                _availableTargetInstances.Add(blockType, instances);
            }
            else if (!instances.Exists(x => x.Id.Equals(targetInstance.Id)))
            {
                // An instance whose id is already listed is not added a second time.
                instances.Add(targetInstance);
            }

            if (!SilentUpdate)
            {
                var evt = TargetInstancesChanged;
                if (evt != null)
                {
                    // Sent outside silent update for every call, with the passed instance, whether
                    // or not it was newly added.
                    evt(this, new TargetInstanceCollectionChangedEventArgs(blockType, NotifyCollectionChangedAction.Add, new List<TargetInstance>() { targetInstance }));
                }
            }

            for (int i = 0, c = Blocks.Count; i < c; i++)
            {
                IDesignTimeBlock block = Blocks[i];

                if (!block.IsTargetValid)
                {
                    if (targetInstance.Id.Equals(block.TargetId))
                    {
                        block.IsTargetValid = true;
                        // The used-list entry is recorded under the blockType argument, not the
                        // block's own type.
                        this.AddTargetIdToUsedList(blockType, block.TargetId);
                        break;
                    }
                    else if (targetInstance.BlockType == block.Type && !string.IsNullOrEmpty(targetInstance.HardwareIdentifier) && targetInstance.HardwareIdentifier == block.HardwareId)
                    {
                        block.TargetId = targetInstance.Id;
                        block.IsTargetValid = true;
                        this.AddTargetIdToUsedList(blockType, block.TargetId);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the target with targetId from the available and used maps of blockType and marks
        /// the first block of that type bound to it as having an invalid target. Returns the
        /// removed instance, or null when it was not available; the used-list cleanup and block
        /// invalidation still run in that case.
        /// </summary>
        public TargetInstance RemoveTargetInstance(IBlockType blockType, string targetId)
        {
            TargetInstance removedInstanceObject = null;

            List<TargetInstance> instances;
            if (_availableTargetInstances.TryGetValue(blockType, out instances))
            {
                int index = -1;
                for (int i = 0; i < instances.Count; i++)
                {
                    if (instances[i].Id.Equals(targetId))
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    removedInstanceObject = instances[index];
                    // Subscriptions on the instance are dropped before it leaves the list, so it
                    // no longer calls back into listeners once removed.
                    removedInstanceObject.DeleteAllDisplayNameChangedDelegates();
                    instances.RemoveAt(index);

                    if (!SilentUpdate)
                    {
                        var evt = TargetInstancesChanged;
                        if (evt != null)
                        {
                            evt(this, new TargetInstanceCollectionChangedEventArgs(blockType, NotifyCollectionChangedAction.Remove, new List<TargetInstance>() { removedInstanceObject }));
                        }
                    }
                }

                // An empty list is removed so that a missing key keeps meaning no known targets
                // for the type, which CanCreateBlockForTarget relies on.
                if (instances.Count == 0)
                {
                    _availableTargetInstances.Remove(blockType);
                }
            }

            HashSet<string> usedInstanceIds;
            if (_usedTargetInstances.TryGetValue(blockType, out usedInstanceIds))
            {
                // Removed directly rather than through RemoveTargetIdFromUsedList, so no
                // UsedTargetInstancesChanged event is raised here.
                usedInstanceIds.Remove(targetId);

                if (usedInstanceIds.Count == 0)
                {
                    _usedTargetInstances.Remove(blockType);
                }
            }

            int blockCount = Blocks.Count;
            for (int i = 0; i < blockCount; i++)
            {
                IDesignTimeBlock block = Blocks[i];
                if (block.Type.Equals(blockType))
                {
                    if (targetId.Equals(block.TargetId))
                    {
                        block.IsTargetValid = false;
                        break;
                    }
                }
            }

            return removedInstanceObject;
        }

        /// <summary>
        /// Drops every known target of a block type. For each instance, the first block in the
        /// model with that target id, of any type, gets IsTargetValid set to false. The used set
        /// for the type is dropped along with the available list, and a single Remove event carries
        /// all removed instances.
        /// </summary>
        public void ClearAllTargetInstances(IBlockType blockType)
        {
            List<TargetInstance> instances;
            if (_availableTargetInstances.TryGetValue(blockType, out instances))
            {
                int blockCount = Blocks.Count;
                for (int i = 0; i < instances.Count; i++)
                {
                    for (int j = 0; j < blockCount; j++)
                    {
                        if (instances[i].Id.Equals(Blocks[j].TargetId))
                        {
                            Blocks[j].IsTargetValid = false;
                            break;
                        }
                    }

                    instances[i].DeleteAllDisplayNameChangedDelegates();
                }

                _availableTargetInstances.Remove(blockType);
                _usedTargetInstances.Remove(blockType);

                if (!SilentUpdate)
                {
                    var evt = TargetInstancesChanged;
                    if (evt != null)
                    {
                        evt(this, new TargetInstanceCollectionChangedEventArgs(blockType, NotifyCollectionChangedAction.Remove, instances));
                    }
                }
            }
        }

        /// <summary>
        /// Marks targetId as bound for blockType without creating a block; see
        /// AddTargetIdToUsedList for the rules.
        /// </summary>
        public void UseTargetInstance(IBlockType blockType, string targetId)
        {
            AddTargetIdToUsedList(blockType, targetId);
        }

        /// <summary>
        /// Reverse of UseTargetInstance.
        /// </summary>
        public void UnuseTargetInstance(IBlockType blockType, string targetId)
        {
            RemoveTargetIdFromUsedList(blockType, targetId);
        }

        /// <summary>
        /// Builds a block through the factory registered for blockType and adds it to the model.
        /// Returns null when the type is null (logged), not registered (not logged), or its target
        /// may not be used; nonexistent targets are allowed here. A Guid.Empty block id is replaced
        /// by a new Guid.
        /// </summary>
        public IDesignTimeBlock CreateDesignTimeBlock(IBlockType blockType, double posX, double posY, Guid tabView, string targetId, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            if (blockType == null)
            {
                Log.Error("Can not create DesignTimeBlock without defined BlockType!");
                return null;
            }

            DesignTimeBlockFactory factory;
            if (!_blockRegistry.TryGetValue(blockType, out factory))
            {
                return null;
            }

            // Factory creates the specialized design time block and returns.
            IDesignTimeBlock block = null;

            // A design time block is created only if the target exists or can exist.
            if (CanCreateBlockForTarget(blockType, targetId, true))
            {
                block = factory.CreateDesignTimeBlock(this, targetId, posX, posY, tabView, (blockId != Guid.Empty) ? blockId : Guid.NewGuid(), scheduleMode, scheduleInstance);
                AddBlockInternal(blockType, targetId, block);
            }

            return block;
        }

        /// <summary>
        /// Decides whether a block of blockType may bind to targetId. No target always passes. A
        /// known target passes when no block of the type uses any target, when the type allows
        /// several blocks per target, or when this target is still unused. An unknown target passes
        /// only if allowNonexistingTargets is set. Example: type without multiple instances, target
        /// "A" known and already in the used set, gives false.
        /// </summary>
        public bool CanCreateBlockForTarget(IBlockType blockType, string targetId, bool allowNonexistingTargets)
        {
            bool result = true;

            if (!string.IsNullOrEmpty(targetId))
            {
                result = false;

                List<TargetInstance> instances;
                // The public read-only view is read here; it wraps the same dictionary as
                // _availableTargetInstances.
                if (AvailableTargetInstances.TryGetValue(blockType, out instances))
                {
                    if (instances.Exists(x => x.Id == targetId))
                    {
                        HashSet<string> instanceUsed;

                        // The target is not used by any block.
                        if (!_usedTargetInstances.TryGetValue(blockType, out instanceUsed))
                        {
                            result = true;
                        }
                        else if (blockType.AllowsMultipleInstancesPerTarget)
                        {
                            result = true;
                        }
                        else if (instanceUsed.Contains(targetId) == false)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = allowNonexistingTargets;
                    }
                }
                else
                {
                    // No target instances are available for the block type.
                    // Create new block only if allowed.
                    return allowNonexistingTargets;
                }
            }

            return result;
        }


        /// <summary>
        /// Linear search; returns the first block with the id, or null.
        /// </summary>
        public IDesignTimeBlock FindBlockByBlockId(Guid id)
        {
            for (int i = 0; i < _blocks.Count; i++)
            {
                IDesignTimeBlock block = _blocks[i];

                if (block.Id == id)
                {
                    return block;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first block whose target id equals targetId with ordinal string equality; a
        /// null argument matches a block with a null target id.
        /// </summary>
        public IDesignTimeBlock FindBlockByBlockTargetId(string targetId)
        {
            for (int i = 0; i < _blocks.Count; i++)
            {
                IDesignTimeBlock block = _blocks[i];

                if (block.TargetId == targetId)
                {
                    return block;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns all blocks based on the given blocktype
        /// </summary>
        public ReadOnlyCollection<IDesignTimeBlock> GetBlocksByType(IBlockType type)
        {
            List<IDesignTimeBlock> newList = new List<IDesignTimeBlock>();

            int blockCount = _blocks.Count;
            for (int i = 0; i < blockCount; i++)
            {
                IDesignTimeBlock b = _blocks[i];
                if (b.Type == type)
                {
                    newList.Add(b);
                }
            }

            return new ReadOnlyCollection<IDesignTimeBlock>(newList);
        }

        /// <summary>
        /// Removes one block owned by this model, returning false for null, foreign or already
        /// removed blocks. The order matters: the block leaves the sibling map and _blocks, frees
        /// its target id, loses its connections, owned flags and template edit tab, then PreDestroy
        /// runs, BlocksChanged is raised and Destroy runs last. Unlike RemoveDesignTimeBlocks, it
        /// leaves IsDirty untouched.
        /// </summary>
        public bool RemoveDesignTimeBlock(IDesignTimeBlock block)
        {
            if (block != null && ReferenceEquals(this, block.Owner))
            {
                int blockIndex = _blocks.IndexOf(block);
                if (0 <= blockIndex)
                {
                    if (!string.IsNullOrEmpty(block.TargetId))
                    {
                        List<IDesignTimeBlock> instances;
                        if (_siblingsForTargetInternal.TryGetValue(block.TargetId, out instances))
                        {
                            instances.Remove(block);

                            var evt = SiblingsForTargetChanged;
                            evt?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, block));
                        }
                    }

                    // IndexOf result is reused so the block is removed at its exact position
                    // without a second search.
                    _blocks.RemoveAt(blockIndex);

                    RemoveTargetIdFromUsedList(block.Type, block.TargetId);
                    DeleteAllBlockConnections(block);
                    DeleteAllOwnedSignalFlags(block);

                    RemoveFromTemplateEditList(block);

                    // Force to fire the Destroyed in the correct order calling PreDestroy in the logical correct order.
                    ((DesignTimeBlock)block).PreDestroy();

                    // The block must be known until is destroyed otherwise occurs problems with auto connections.
                    FireBlocksChanged(new List<IDesignTimeBlock>() { block }, null, ListAction.Removed);

                    ((DesignTimeBlock)block).Destroy();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Batch form of RemoveDesignTimeBlock. Each block is detached as in the single version;
        /// then PreDestroy runs for all removed blocks, one BlocksChanged carries them together,
        /// and Destroy runs for all. Null, foreign or already removed entries are skipped, so a
        /// block listed twice is only removed once. Returns whether anything was removed.
        /// </summary>
        public bool RemoveDesignTimeBlocks(IList<IDesignTimeBlock> blocks)
        {
            List<IDesignTimeBlock> removedBlocks = new List<IDesignTimeBlock>();
            for (int i = 0, blocksCount = blocks.Count; i < blocksCount; i++)
            {
                IDesignTimeBlock block = blocks[i];

                if (block != null && ReferenceEquals(this, block.Owner))
                {
                    int blockIndex = _blocks.IndexOf(block);
                    if (0 <= blockIndex)
                    {
                        if (!string.IsNullOrEmpty(block.TargetId))
                        {
                            List<IDesignTimeBlock> instances;
                            if (_siblingsForTargetInternal.TryGetValue(block.TargetId, out instances))
                            {
                                instances.Remove(block);

                                var evt = SiblingsForTargetChanged;
                                evt?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, block));
                            }
                        }

                        removedBlocks.Add(block);

                        _blocks.RemoveAt(blockIndex);

                        RemoveTargetIdFromUsedList(block.Type, block.TargetId);
                        DeleteAllBlockConnections(block);
                        DeleteAllOwnedSignalFlags(block);

                        RemoveFromTemplateEditList(block);
                    }
                }
            }

            if (removedBlocks.Count > 0)
            {
                for (int i = 0; i < removedBlocks.Count; i++)
                {
                    // Force to fire the Destroyed in the correct order calling PreDestroy in the logical correct order.
                    ((DesignTimeBlock)removedBlocks[i]).PreDestroy();
                }

                // The block must be known until is destroyed otherwise occurs problems with auto connections.
                FireBlocksChanged(removedBlocks, null, ListAction.Removed);

                for (int i = 0; i < removedBlocks.Count; i++)
                {
                    ((DesignTimeBlock)removedBlocks[i]).Destroy();
                }

                // Marked dirty only when at least one block was removed and no silent update is
                // running.
                if (!SilentUpdate)
                {
                    IsDirty = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Live read-only view over the block list; see _blocksReadOnly.
        /// </summary>
        public ReadOnlyCollection<IDesignTimeBlock> Blocks => _blocksReadOnly ?? (_blocksReadOnly = _blocks.AsReadOnly());

        public ReadOnlyCollection<ISignalFlag> SignalFlags => _signalFlagsReadOnly ?? (_signalFlagsReadOnly  = _signalFlags.AsReadOnly());

        /// <summary>
        /// Live views over the registry's keys and factories; they change when factories are
        /// registered or Reset empties the registry.
        /// </summary>
        public IEnumerable<IBlockType> BlockTypes => _blockRegistry.Keys;

        public IEnumerable<DesignTimeBlockFactory> BlockFactories => _blockRegistry.Values;

        /// <summary>
        /// False when no scheduler is attached.
        /// </summary>
        public bool SchedulerIsActive
        {
            get
            {
                bool active = false;

                if (_scheduler != null)
                {
                    active = _scheduler.IsActive;
                }

                return active;
            }
        }

        /// <summary>
        /// While true, BlocksChanged, the tab, template edit and signal flag list events,
        /// TargetInstancesChanged, CurrentTabChanged and most dirty marking are suppressed.
        /// Sibling, used-target, template list and some template edit events still fire. Set only
        /// by BeginSilentUpdate and EndSilentUpdate.
        /// </summary>
        public bool SilentUpdate { get; private set; }

        /// <summary>
        /// Same flag as SilentUpdate, read under a loading-oriented name.
        /// </summary>
        public bool IsModelLoading => SilentUpdate;

        public ReadOnlyCollection<IWorkflowTabModel> TabList { get; }
        public ReadOnlyCollection<WorkflowTemplateModel> TemplateEditList { get; }
        public ReadOnlyDictionary<Guid, IPersistentWorkflowTemplate> TemplateList { get; }
        public ReadOnlyCollection<Guid> CreatedTemplates { get; }
        public ReadOnlyDictionary<Guid, IDesignTimeWorkflowModel> WorkflowModels { get; }

        public ReadOnlyDictionary<IBlockType, DesignTimeBlockFactory> BlockDictionary { get;  }

        public ReadOnlyDictionary<string, List<IDesignTimeBlock>> SiblingsForTarget { get; }

        public ReadOnlyDictionary<IBlockType, HashSet<string>> UsedTargetInstances { get; }

        public ReadOnlyDictionary<IBlockType, List<TargetInstance>> AvailableTargetInstances { get; }

        /// <summary>
        /// The value is stored even during a silent update; only the event is held back. The
        /// event's sender is the new current tab, which may be null.
        /// </summary>
        public IWorkflowTabModel CurrentTab
        {
            get => _currentTab;
            set
            {
                _currentTab = value;

                if (!SilentUpdate)
                {
                    CurrentTabChanged?.Invoke(CurrentTab, new ValueEventArgs<IWorkflowTabModel>(value));
                }
            }
        }

        /// <summary>
        /// Rewires the IsActiveChanged subscription so that only the currently attached scheduler
        /// forwards its changes through SchedulerIsActiveChanged; assigning null detaches the old
        /// one.
        /// </summary>
        internal WorkflowScheduler Scheduler
        {
            get => _scheduler;
            set
            {
                if (_scheduler != null)
                {
                    _scheduler.IsActiveChanged -= HandleSchedulerIsActiveChanged;
                }

                _scheduler = value;

                if (_scheduler != null)
                {
                    _scheduler.IsActiveChanged += HandleSchedulerIsActiveChanged;
                }
            }
        }

        /// <summary>
        /// A flag, not a counter: nested calls do not stack, and the first EndSilentUpdate ends the
        /// silent phase.
        /// </summary>
        public void BeginSilentUpdate()
        {
            SilentUpdate = true;
        }

        /// <summary>
        /// Lets every block finish loading through OnParentModelLoaded. A block that throws is
        /// logged through Notify and removed, while SilentUpdate is still true, so those removals
        /// raise no BlocksChanged and do not mark the model dirty. ModifiedDuringLoad records
        /// whether any block was dropped. The finally block ends the silent phase even if something
        /// throws; SilentUpdateEnded is raised only on normal completion, and the method then
        /// returns true.
        /// </summary>
        public bool EndSilentUpdate()
        {
            try
            {
                List<IDesignTimeBlock> damagedBlocks = new List<IDesignTimeBlock>();

                // The count is taken once; failing blocks are only collected here and removed
                // after the loop, so the list does not change while it is being walked.
                for (int i = 0, blockCount = Blocks.Count; i < blockCount; i++)
                {
                    try
                    {
                        Blocks[i].OnParentModelLoaded();
                    }
                    catch (Exception)
                    {
                        damagedBlocks.Add(Blocks[i]);
                        Notify.Error(string.Format("Unable to update block. Type: '{0}' Name: '{1}' Id: '{2}'. Block update preparation failed. The block has been removed from the show. Continuing loading...", Blocks[i].Identifier, Blocks[i].DisplayName, Blocks[i].Id));
                    }
                }

                for (int i = 0, c = damagedBlocks.Count; i < c; i++)
                {
                    RemoveDesignTimeBlocks(damagedBlocks);
                }

                ModifiedDuringLoad = damagedBlocks.Count > 0;
            }
            finally
            {
                SilentUpdate = false;
            }

            SilentUpdateEnded?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Disconnects every connection on the block's ports and on interchangeable inputs whose
        /// current content is a port. Each connection list is walked from its end so that a
        /// disconnect that shrinks the list does not skip entries.
        /// </summary>
        public void DeleteAllBlockConnections(IDesignTimeBlock block)
        {
            for (int i = block.Ports.Count - 1; i >= 0; i--)
            {
                IDesignTimePort port = block.Ports[i];

                for (int j = port.Connections.Count - 1; j >= 0; j--)
                {
                    IDesignTimeConnection conn = port.Connections[j];
                    port.Disconnect(conn);
                }
            }

            for (int i = block.InterchangeableInputs.Count - 1; i >= 0; i--)
            {
                IDesignTimeInterchangeableInput input = block.InterchangeableInputs[i];
                if (input.CurrentContentType == InterchangeableInputType.Port)
                {
                    IDesignTimePort port = (IDesignTimePort)input.CurrentContent;

                    for (int j = port.Connections.Count - 1; j >= 0; j--)
                    {
                        IDesignTimeConnection conn = port.Connections[j];
                        port.Disconnect(conn);
                    }
                }
            }
        }

        /// <summary>
        /// Appends without checking for an open entry for the same block, then makes the new entry
        /// current.
        /// </summary>
        private void AddTemplateToEditList(WorkflowTemplateModel templateToEdit)
        {
            _templateEditList.Add(templateToEdit);
            CurrentTab = templateToEdit;

            if (!SilentUpdate)
            {
                var templateListChangedHandler = TemplateEditListChanged;
                if (templateListChangedHandler != null)
                {
                    templateListChangedHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<WorkflowTemplateModel> { templateToEdit }));
                }
            }
        }

        /// <summary>
        /// Common entry point for new blocks; a null instance is ignored. The block joins the
        /// sibling list of its target only when targetId is non-empty, is appended to _blocks, and
        /// its own TargetId is recorded as used. Template blocks, recognised by reference to
        /// TemplateBlock.Type, also record their id in the created templates. The model is marked
        /// dirty even during a silent update, while BlocksChanged is held back then.
        /// </summary>
        private void AddBlockInternal(IBlockType blockType, string targetId, IDesignTimeBlock instance)
        {
            if (instance != null)
            {
                if (!string.IsNullOrEmpty(targetId))
                {
                    List<IDesignTimeBlock> instances;
                    if (_siblingsForTargetInternal.TryGetValue(targetId, out instances))
                    {
                        instances.Add(instance);
                    }
                    else
                    {
                        _siblingsForTargetInternal.Add(targetId, new List<IDesignTimeBlock> { instance });
                    }

                    // Raised even during a silent update.
                    SiblingsForTargetChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, instance));
                }

                _blocks.Add(instance);

                // Uses the block's own TargetId, which the factory set, rather than the targetId
                // argument used for the sibling map.
                AddTargetIdToUsedList(blockType, instance.TargetId);

                if (ReferenceEquals(blockType, TemplateBlock.Type))
                {
                    _createdTemplates.Add(instance.Id);
                }

                FireBlocksChanged(null, new List<IDesignTimeBlock>() { instance }, ListAction.Added);

                IsDirty = true;
            }
        }

        /// <summary>
        /// Only output ports own flags. For plain ports and interchangeable inputs the flag loops
        /// run backwards so removal does not skip entries.
        /// </summary>
        private void DeleteAllOwnedSignalFlags(IDesignTimeBlock block)
        {
            for (int i = 0; i < block.Ports.Count; i++)
            {
                IDesignTimePort port = block.Ports[i];
                if (port.Direction == PortDirection.Out)
                {
                    for (int j = port.SignalFlags.Count - 1; j >= 0; j--)
                    {
                        RemoveSignalFlag(port.SignalFlags[j]);
                    }
                }
            }

            for (int i = 0; i < block.InterchangeableInputs.Count; i++)
            {
                IDesignTimeInterchangeableInput input = block.InterchangeableInputs[i];
                if (input.CurrentContentType == InterchangeableInputType.Port)
                {
                    IDesignTimePort port = (IDesignTimePort)input.CurrentContent;
                    if (port.Direction == PortDirection.Out)
                    {
                        for (int j = port.SignalFlags.Count - 1; j >= 0; j--)
                        {
                            RemoveSignalFlag(port.SignalFlags[j]);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Records targetId as used for blockType; empty or null ids are ignored. A new type gets a
        /// set and an Add event. For an existing type the id is added, with an event, when it is
        /// new or when the type allows several blocks per target; in the latter case the event
        /// fires even for an id already present, although the set still holds it once.
        /// </summary>
        private void AddTargetIdToUsedList(IBlockType blockType, string targetId)
        {
            if (!string.IsNullOrEmpty(targetId))
            {
                HashSet<string> targetIds;
                if (!_usedTargetInstances.TryGetValue(blockType, out targetIds))
                {
                    targetIds = new HashSet<string>() { targetId };
                    _usedTargetInstances[blockType] = targetIds;
                    OnUsedTargetInstancesChanged(new TargetInstanceCollectionChangedEventArgs(blockType, NotifyCollectionChangedAction.Add, new List<Tuple<string, IBlockType>>() { new Tuple<string, IBlockType>(targetId, blockType) }));
                }
                else if (blockType.AllowsMultipleInstancesPerTarget || targetIds.Contains(targetId) == false)
                {
                    targetIds.Add(targetId);
                    OnUsedTargetInstancesChanged(new TargetInstanceCollectionChangedEventArgs(blockType, NotifyCollectionChangedAction.Add, new List<Tuple<string, IBlockType>>() { new Tuple<string, IBlockType>(targetId, blockType) }));
                }
            }
        }

        /// <summary>
        /// Removes targetId from the used set of blockType and raises a Remove event whenever the
        /// type has a set, even if the id was not in it. An emptied set removes the type's key.
        /// </summary>
        private void RemoveTargetIdFromUsedList(IBlockType blockType, string targetId)
        {
            HashSet<string> targetIds;
            if (!string.IsNullOrEmpty(targetId) && _usedTargetInstances.TryGetValue(blockType, out targetIds))
            {
                targetIds.Remove(targetId);
                OnUsedTargetInstancesChanged(new TargetInstanceCollectionChangedEventArgs(blockType, NotifyCollectionChangedAction.Remove, new List<Tuple<string, IBlockType>>() { new Tuple<string, IBlockType>(targetId, blockType) }));
                if (targetIds.Count == 0)
                {
                    _usedTargetInstances.Remove(blockType);
                }
            }
        }

        /// <summary>
        /// Only template blocks are handled: their open edit entry, if any, is removed with an
        /// event, and their id leaves the created templates. Each list loses at most one entry.
        /// </summary>
        private void RemoveFromTemplateEditList(IDesignTimeBlock block)
        {
            bool isTemplateBlock = ReferenceEquals(block.Type, TemplateBlock.Type);

            if (isTemplateBlock)
            {
                for (int i = 0; i < _templateEditList.Count; i++)
                {
                    if (_templateEditList[i].TemplateBlockId == block.Id)
                    {
                        WorkflowTemplateModel currentTabRemoved = _templateEditList[i];
                        _templateEditList.RemoveAt(i);

                        var templateListChangedHandler = TemplateEditListChanged;
                        if (templateListChangedHandler != null)
                        {
                            templateListChangedHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<WorkflowTemplateModel> { currentTabRemoved }));
                        }

                        break;
                    }
                }

                for (int i = 0; i < _createdTemplates.Count; i++)
                {
                    if (_createdTemplates[i] == block.Id)
                    {
                        _createdTemplates.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Not gated by SilentUpdate, unlike FireBlocksChanged.
        /// </summary>
        private void OnUsedTargetInstancesChanged(TargetInstanceCollectionChangedEventArgs e)
        {
            EventHandler<TargetInstanceCollectionChangedEventArgs> evt = UsedTargetInstancesChanged;

            if (evt != null)
            {
                evt(this, e);
            }
        }

        /// <summary>
        /// Single place where BlocksChanged is raised; nothing is sent during a silent update.
        /// Removals pass the blocks as old values, additions as new values.
        /// </summary>
        private void FireBlocksChanged(IList<IDesignTimeBlock> oldValues, IList<IDesignTimeBlock> newValues, ListAction action)
        {
            if (!SilentUpdate)
            {
                EventHandler<ListChangedEventArgs<IDesignTimeBlock>> localBlocksChangedEvent = BlocksChanged;

                if (localBlocksChangedEvent != null)
                {
                    localBlocksChangedEvent(this, new ListChangedEventArgs<IDesignTimeBlock>(oldValues, newValues, action));
                }
            }
        }


        /// <summary>
        /// Re-raises the scheduler's change with this model as sender, so listeners subscribe to
        /// the model rather than to whichever scheduler is attached.
        /// </summary>
        private void HandleSchedulerIsActiveChanged(object sender, EventArgs e)
        {
            EventHandler localSchedulerIsActiveChangedEvent = SchedulerIsActiveChanged;

            if (localSchedulerIsActiveChangedEvent != null)
            {
                localSchedulerIsActiveChangedEvent(this, e);
            }
        }


        /// <summary>
        /// Matches block types by Identifier so distinct IBlockType objects describing the same
        /// type share one registry entry. A null on either side never matches, not even two nulls,
        /// and a null hashes to 0.
        /// </summary>
        private class CompareBlockType : EqualityComparer<IBlockType>
        {
            public override bool Equals(IBlockType x, IBlockType y)
            {
                if (x == null || y == null)
                {
                    return false;
                }

                return x.Identifier.Equals(y.Identifier);
            }

            public override int GetHashCode(IBlockType obj)
            {
                if (obj != null)
                {
                    return obj.Identifier.GetHashCode();
                }

                return 0;
            }
        }
    }
}
