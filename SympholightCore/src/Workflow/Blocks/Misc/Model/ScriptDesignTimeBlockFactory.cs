/*
 * Keeps the workflow model's Script target instances in step with the public types of the current
 * scripts assembly, and creates the Script design-time blocks for those targets. The constructor
 * subscribes to the script model's assembly-changed event and Dispose unsubscribes. On each change
 * the handler reflects over the assembly and collects each public type that has at least one
 * public static method. It then relabels targets that already exist, adds targets for new types
 * and removes targets left without a type. If the assembly or the per-class id map is null, every
 * Script target is cleared instead.
 */
using log4net;
using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class ScriptDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Scripting", "Script", 110, 12, string.Empty, "Use this block to add Scripts to the Workflow Designer, e.g. if you want to start Scripts based on Action Pad button presses.", true, false);
        private readonly IDesignTimeWorkflowModel _workflowModel;
        private readonly ScriptModel _scriptModel;
        private readonly ILog _notifier = LogManager.GetLogger("Notify", "Scripting");

        public ScriptDesignTimeBlockFactory(IDesignTimeWorkflowModel workflowModel, ScriptModel scriptModel) : base(ScriptBlock.Type, _hierarchyElement)
        {
            _workflowModel = workflowModel ?? throw new ArgumentNullException(nameof(workflowModel));
            _scriptModel = scriptModel;
            // The script model holds a reference to this factory through this handler until
            // Dispose removes it, so Dispose must be called to detach the factory.
            _scriptModel.ShowScriptsAssemblyChanged += HandleShowScriptsAssemblyChanged;
        }

        public void Dispose()
        {
            if (_scriptModel != null)
            {
                _scriptModel.ShowScriptsAssemblyChanged -= HandleShowScriptsAssemblyChanged;
            }
        }

        /// <summary>
        /// True because each Script block belongs to one target instance; the targetId passed to
        /// CreateDesignTimeBlock is handed on to the block.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks => true;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new ScriptDesignTimeBlock(owner, targetId, posX, posY, tabView, blockId, _scriptModel, scheduleMode, scheduleInstance);
        }

        private void HandleShowScriptsAssemblyChanged(object sender, EventArgs e)
        {
            if (_scriptModel.ShowScriptsAssembly != null && _scriptModel.ShowScriptIdPerClass != null)
            {
                // The copy is a worklist: each target matched to a type is taken out of it, and
                // whatever is left at the end is removed from the model. Copying also keeps the
                // model's own list untouched while targets are added inside the loop. Example:
                // targets A and B, assembly types A and C: A is relabelled, C is added, and B is
                // removed.
                List<TargetInstance> scriptTargets = _workflowModel.AvailableTargetInstances.TryGetValue(ScriptBlock.Type, out List<TargetInstance> targets) ? new List<TargetInstance>(targets) : new List<TargetInstance>();

                // A set, because the method loop below adds the same type once for every public
                // static method it finds.
                HashSet<Type> scripts = new HashSet<Type>();

                Type[] types;

                try
                {
                    types = _scriptModel.ShowScriptsAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    _notifier.Error("Some types of the show scripts assembly could not be loaded: " + ex.Message);
                    // ReflectionTypeLoadException.Types holds null for each type that failed to
                    // load, so the nulls are dropped and the types that did load are still
                    // synchronised.
                    types = Array.FindAll(ex.Types ?? new Type[0], t => t != null);
                }
                catch (Exception ex)
                {
                    _notifier.Error("The types of the show scripts assembly could not be loaded: " + ex.Message);
                    // Any other failure returns before any target is changed.
                    return;
                }

                for (int iType = 0; iType < types.Length; iType++)
                {
                    Type type = types[iType];
                    if (type.IsPublic)
                    {
                        try
                        {
                            MethodInfo[] methods = type.GetMethods();
                            foreach (MethodInfo method in methods)
                            {
                                // One public static method is enough to make the type count as a
                                // script.
                                if (method.IsPublic && method.IsStatic)
                                {
                                    scripts.Add(type);
                                }
                            }
                        }
                        catch (AmbiguousMatchException)
                        {
                            _notifier.Error("Script " + type.Name + " contains more than one run method. This is not supported.");
                        }
                    }
                }

                foreach (Type script in scripts)
                {
                    bool found = false;
                    for (int iTarget = 0; iTarget < scriptTargets.Count; iTarget++)
                    {
                        TargetInstance target = scriptTargets[iTarget];
                        // Targets are matched on the type's simple Name, without its namespace, so
                        // two types with the same name in different namespaces map to one target.
                        if (target.Id == script.Name)
                        {
                            HierarchyElement newHierarchyElement = new HierarchyElement(target.TreeHierarchy)
                            {
                                DisplayName = script.Name
                            };
                            target.TreeHierarchy = newHierarchyElement;
                            target.DisplayName = script.Name;
                            // Removing while indexing is allowed here only because the loop breaks
                            // right after the removal.
                            scriptTargets.RemoveAt(iTarget);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        HierarchyElement newHierarchyElement = new HierarchyElement(VisualHierarchy)
                        {
                            DisplayName = script.Name
                        };
                        // A new target uses the type name as both its id and its display name.
                        _workflowModel.AddTargetInstance(ScriptBlock.Type, new TargetInstance(script.Name, script.Name, null, ScriptBlock.Type, newHierarchyElement));
                    }
                }

                // Targets still in the worklist were not matched by any type; they are removed by
                // their display name.
                for (int iTarget = 0; iTarget < scriptTargets.Count; iTarget++)
                {
                    _workflowModel.RemoveTargetInstance(ScriptBlock.Type, scriptTargets[iTarget].DisplayName);
                }
            }
            else
            {
                _workflowModel.ClearAllTargetInstances(ScriptBlock.Type);
            }
        }
    }
}
