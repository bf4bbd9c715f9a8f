/*
 * Keeps the workflow model's target instances for one block type in step with the objects in a
 * design-time content. An added object whose class IsKindOf the given content class gets a target
 * instance, built by the supplied function, that is added to the model. A removed object of that
 * kind is removed from the model and reported through TargetInstanceRemoved. Changes to an
 * object's identifier or display name update the DisplayName of its matching instance. Destroy
 * unsubscribes from the content and drops every TargetInstanceRemoved handler.
 */
using System;
using System.Collections.Specialized;
using Torverex.Content.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
    /// <summary>
    /// Pairs the instance that RemoveTargetInstance returned with the content object that instance
    /// stood for.
    /// </summary>
    internal class TargetInstanceRemovedEventArgs
    {
        public TargetInstanceRemovedEventArgs(TargetInstance targetInstance, DesignTimeContentObject contentObject)
        {
            TargetInstance = targetInstance;
            ContentObject = contentObject;
        }

        public TargetInstance TargetInstance { get; }
        public DesignTimeContentObject ContentObject { get; }
    }

    internal sealed class TargetInstanceContentObserver
    {
        public event EventHandler<TargetInstanceRemovedEventArgs> TargetInstanceRemoved;

        public TargetInstanceContentObserver(IBlockType type, ContentClass contentClass, DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel, Func<DesignTimeContentObject, string, string, string, IBlockType, TargetInstance> createTargetInstanceFunction)
        {
            if (contentClass == null)
            {
                throw new ArgumentNullException(nameof(contentClass));
            }
            if (workflowModel == null)
            {
                throw new ArgumentNullException(nameof(workflowModel));
            }

            _type = type;
            _workflowModel = workflowModel;
            _contentClass = contentClass;
            DesignTimeContentModel = designTimeContent;
            _createTargetInstanceFunction = createTargetInstanceFunction;
            DesignTimeContentModel.ElementsChanged += HandleDesignTimeContentElementsChanged;
            DesignTimeContentModel.PropertyChanged += HandleDesignTimeContentDisplayNameChanged;
        }

        public DesignTimeContent DesignTimeContentModel { get; }

        public void Destroy()
        {
            DesignTimeContentModel.PropertyChanged -= HandleDesignTimeContentDisplayNameChanged;
            DesignTimeContentModel.ElementsChanged -= HandleDesignTimeContentElementsChanged;
            // Setting the event to null drops every subscriber at once, so no removal is reported
            // afterwards.
            TargetInstanceRemoved = null;
        }

        public void HandleDesignTimeContentDisplayNameChanged(object sender, DesignTimePropertyEventArgs e)
        {
            // Only changes to the identifier or display name properties are handled, and they are
            // matched by descriptor reference.
            if (ReferenceEquals(e.Property.Description, BaseContentClass.PropertyIdentifier) ||
                ReferenceEquals(e.Property.Description, BaseContentClass.PropertyDisplayName))
            {
                if (_workflowModel.AvailableTargetInstances.TryGetValue(_type, out var list))
                {
                    for (var i = 0; i < list.Count; ++i)
                    {
                        var item = list[i];
                        // Instances are matched by the object's ID as a string, the same Id given
                        // when they were added. The first match is updated and the handler
                        // returns.
                        if (e.Property.OwnerObject.ID.ToString() == item.Id)
                        {
                            // The name prefers the identifier, then the display name, then
                            // "<unnamed " plus the class display name. For example, an object with
                            // no identifier and display name "Master" is shown as "Master".
                            var displayName = e.Property.OwnerObject.GetPropertyValue(BaseContentClass.PropertyIdentifier) ??
                                              e.Property.OwnerObject.GetPropertyValue(BaseContentClass.PropertyDisplayName) ??
                                              "<unnamed " + e.Property.OwnerObject.Type.ContentClass.DisplayName + ">";
                            item.DisplayName = displayName;
                            return;
                        }
                    }
                }
            }
        }

        private void HandleDesignTimeContentElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only Add and Remove are handled, so Replace, Move and Reset change nothing here.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        for (var i = 0; i < e.NewItems.Count; ++i)
                        {
                            var obj = (DesignTimeContentObject)e.NewItems[i];
                            // Objects of other classes are skipped, so only objects whose class
                            // IsKindOf the observed class get instances.
                            if (obj.Type.ContentClass.IsKindOf(_contentClass))
                            {
                                // Uses the same naming order as the rename handler, so a later
                                // rename produces a name built the same way.
                                var displayName = obj.GetPropertyValue(BaseContentClass.PropertyIdentifier) ??
                                                  obj.GetPropertyValue(BaseContentClass.PropertyDisplayName) ??
                                                  "<unnamed " + obj.Type.ContentClass.DisplayName + ">";
                                // The function receives the object, its ID string as the Id, the
                                // computed name, null as the fourth argument and the block type.
                                var object2Use = _createTargetInstanceFunction(obj, obj.ID.ToString(), displayName, null, _type);
                                _workflowModel.AddTargetInstance(_type, object2Use);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:

                    if (e.OldItems != null)
                    {
                        for (var i = 0; i < e.OldItems.Count; ++i)
                        {
                            var obj = (DesignTimeContentObject)e.OldItems[i];
                            if (obj.Type.ContentClass.IsKindOf(_contentClass))
                            {
                                // The model removes the instance by the object's ID string, and
                                // the event passes along whatever it returned together with the
                                // removed object.
                                var targetInstance = _workflowModel.RemoveTargetInstance(_type, obj.ID.ToString());
                                TargetInstanceRemoved?.Invoke(this, new TargetInstanceRemovedEventArgs(targetInstance, obj));
                            }
                        }
                    }
                    break;
            }
        }

        private readonly IBlockType _type;
        private readonly IDesignTimeWorkflowModel _workflowModel;
        private readonly ContentClass _contentClass;
        private readonly Func<DesignTimeContentObject, string, string, string, IBlockType, TargetInstance> _createTargetInstanceFunction;
    }
}
