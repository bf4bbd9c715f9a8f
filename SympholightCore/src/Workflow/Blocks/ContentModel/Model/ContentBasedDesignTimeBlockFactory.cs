/*
 * Base for block factories whose blocks are tied to instances of a content class. The constructor
 * builds a TargetInstanceContentObserver and passes it GetTargetInstance as the callback for
 * making TargetInstance objects. Each instance made there is subscribed so a display name change
 * rebuilds its tree hierarchy entry. When the observer reports a removal, that subscription is
 * dropped and the overridable TargetInstanceRemoved hook runs, and Dispose detaches from and
 * destroys the observer.
 */
using System;

using Torverex.Content.Model;
using Torverex.Contracts.Internal.EventArgs;

using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
    abstract class ContentBasedDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
    {
        #region Fields

        private readonly TargetInstanceContentObserver _contentObserver;

        protected readonly DesignTimeContent _designTimeContent;

        #endregion Fields

        #region Constructors

        protected ContentBasedDesignTimeBlockFactory(IBlockType type, ContentClass contentClass, DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel, HierarchyElement visualHierarchy)
            : base(type, visualHierarchy)
        {
            if (contentClass == null)
            {
                throw new ArgumentNullException("contentClass");
            }
            if (workflowModel == null)
            {
                throw new ArgumentNullException("workflowModel");
            }

            _contentObserver = new TargetInstanceContentObserver(type, contentClass, designTimeContent, workflowModel, GetTargetInstance);
            _contentObserver.TargetInstanceRemoved += HandleContentObserverTargetInstanceRemoved;
            _designTimeContent = designTimeContent;
        }

        #endregion Constructors

        #region Properties

        public override bool CreatesInstanceBasedBlocks
        {
            get
            {
                return true;
            }
        }

        #endregion Properties

        #region Methods

        protected virtual TargetInstance GetTargetInstance(DesignTimeContentObject contentObject, string id, string displayName, string type, IBlockType blockType)
        {
            // The instance's hierarchy element is built from this factory's VisualHierarchy but
            // carries the instance's own display name.
            var visualHierarchy = new HierarchyElement(VisualHierarchy)
            {
                DisplayName = displayName
            };

            var newInstance = new TargetInstance(id, displayName, type, blockType, visualHierarchy);
            // HandleContentObserverTargetInstanceRemoved removes this subscription, so an override
            // that skips it leaves name changes unhandled.
            newInstance.DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;
            return newInstance;
        }

        /// <summary>
        /// Empty hook for derived factories, called after the removed instance's name handler has
        /// been detached.
        /// </summary>
        protected virtual void TargetInstanceRemoved(TargetInstance targetInstance, DesignTimeContentObject contentObject)
        {
        }

        protected void HandleTargetInstanceDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            var targetInstance = (TargetInstance)sender;
            // Builds a new element from the current TreeHierarchy with the new name and assigns it
            // back, rather than changing the existing element.
            var updatedHierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
            {
                DisplayName = e.NewValue
            };
            targetInstance.TreeHierarchy = updatedHierarchy;
        }

        private void HandleContentObserverTargetInstanceRemoved(object sender, TargetInstanceRemovedEventArgs e)
        {
            // Detaching first means the removed instance no longer updates its tree entry.
            e.TargetInstance.DisplayNameChanged -= HandleTargetInstanceDisplayNameChanged;
            TargetInstanceRemoved(e.TargetInstance, e.ContentObject);
        }

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// Passing false releases nothing, since the observer is only detached and destroyed when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _contentObserver.TargetInstanceRemoved -= HandleContentObserverTargetInstanceRemoved;
                _contentObserver.Destroy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
