/*
 * Base class for runtime blocks that track one content object, chosen by the block's target id.
 * The id string is parsed as a Guid and watched through a ContentObjectObserver, whose
 * ContentChanged event becomes a call to the virtual OnContentObjectChanged hook. When the target
 * id changes, the hook gets the old and new objects and the observer is rebuilt for the new id.
 * OnDestroy detaches and destroys the observer. Derived classes reach the model and the object
 * only through the current observer.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal abstract class ContentBasedRuntimeBlock<TContentType> : RuntimeBlock
        where TContentType : RuntimeContentObject
    {
        #region Constructors

        protected ContentBasedRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IBlockType blockType,
            RuntimeContent runtimeContent,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            string targetId)
            : base(
                owner,
                notifyInitialized,
                blockType,
                blockId,
                designTimeBlockIdentifier,
                scheduleMode,
                scheduleInstance,
                targetId)
        {
            // A null content model is rejected before any observer is built; the exception thrown
            // is ArgumentException, not ArgumentNullException.
            if (runtimeContent == null)
                throw new ArgumentException("runtimeContent");

            Guid parsedTargetObjectId;
            // A target id that does not parse as a Guid, such as null or free text, maps to
            // Guid.Empty, and the observer still looks that id up.
            if (!Guid.TryParse(targetId, out parsedTargetObjectId))
                parsedTargetObjectId = Guid.Empty;

            _runtimneContentObjectObserver = new ContentObjectObserver<TContentType>(
                runtimeContent,
                parsedTargetObjectId);
            _runtimneContentObjectObserver.ContentChanged += HandleRuntimeContentObjectObserverContentChanged;
        }

        #endregion
        #region Public Methods and Properties

        #endregion
        #region Protected Methods and Properties

        protected RuntimeContent RuntimeContent
        {
            // Read from the current observer. Each replacement observer is built from this same
            // value, so the model stays the same across target changes.
            get { return _runtimneContentObjectObserver.RuntimeContentModel; }
        }

        protected TContentType RuntimeContentObject
        {
            get { return _runtimneContentObjectObserver.RuntimeContentObject; }
        }

        /// <summary>
        /// Unsubscribing before Destroy keeps later content-model notifications from reaching a
        /// destroyed block; Destroy itself raises no ContentChanged.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _runtimneContentObjectObserver.ContentChanged -= HandleRuntimeContentObjectObserverContentChanged;
            _runtimneContentObjectObserver.Destroy();
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);

            Guid parsedOldTargetObjectId;
            if (!Guid.TryParse(oldTargetId, out parsedOldTargetObjectId))
                parsedOldTargetObjectId = Guid.Empty;
            Guid parsedNewTargetObjectId;
            if (!Guid.TryParse(newTargetId, out parsedNewTargetObjectId))
                parsedNewTargetObjectId = Guid.Empty;

            // Both objects are fetched with false as the second GetInstance argument, unlike the
            // observer's lookup, and are handed to the hook before the observer is swapped. The
            // casts assume each id yields a TContentType or null.
            var oldObject = (TContentType) RuntimeContent.GetInstance(parsedOldTargetObjectId, false);
            var newObject = (TContentType) RuntimeContent.GetInstance(parsedNewTargetObjectId, false);
            OnContentObjectChanged(oldObject, newObject);

            // The old observer is detached and destroyed first, so it stops reacting to the model
            // and drops its object. RuntimeContent is still read from it afterwards; this works
            // because its model property is get-only and Destroy does not clear it.
            _runtimneContentObjectObserver.ContentChanged -= HandleRuntimeContentObjectObserverContentChanged;
            _runtimneContentObjectObserver.Destroy();
            _runtimneContentObjectObserver = new ContentObjectObserver<TContentType>(
                RuntimeContent,
                parsedNewTargetObjectId);
            _runtimneContentObjectObserver.ContentChanged += HandleRuntimeContentObjectObserverContentChanged;
        }

        /// <summary>
        /// Does nothing by default. Overrides see null on either side when no object is held, for
        /// example after a Remove or a Reset.
        /// </summary>
        protected virtual void OnContentObjectChanged(TContentType oldObject, TContentType newObject)
        {
        }

        #endregion

        #region Private Methods and Properties

        private ContentObjectObserver<TContentType> _runtimneContentObjectObserver;

        /// <summary>
        /// Passes the observer's previous and current objects unchanged to the hook.
        /// </summary>
        private void HandleRuntimeContentObjectObserverContentChanged(object sender,ValueChangedEventArgs<TContentType> e)
        {
            OnContentObjectChanged(e.OldValue, e.NewValue);
        }

        #endregion
    }
}
