/*
 * Follows one content object, identified by a fixed Guid, inside a RuntimeContent model. The
 * constructor fetches the object and subscribes to the model's collection-change event. An Add of
 * an item with that id fetches it again, while a Remove of that id or any Reset drops it; each of
 * these raises ContentChanged with the previous and current objects. The held object is replaced
 * only through the private setter, which releases the old one under a lock. Destroy must be called
 * to release the object and unsubscribe from the model.
 */
using System;
using System.Collections.Specialized;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.EventArgs;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class ContentObjectObserver<TContentType>
        where TContentType : RuntimeContentObject
    {
        #region Constructors

        public ContentObjectObserver(RuntimeContent runtimeContentModel, Guid targetId)
        {
            // The null check runs before the subscription, so a failed construction leaves no
            // handler attached to a model.
            if (runtimeContentModel == null)
                throw new ArgumentException("runtimeContentModel");

            _targetId = targetId;
            RuntimeContentModel = runtimeContentModel;
            // Fetched with true as the second GetInstance argument, before the change handler is
            // attached.
            RuntimeContentObject = GetContentObject(targetId);
            RuntimeContentModel.ContentChanged += HandleRuntimeContentModelContentChanged;
        }

        #endregion
        #region Public Methods and Properties

        public RuntimeContent RuntimeContentModel { get; }

        public TContentType RuntimeContentObject
        {
            get { return _runtimeContentObject; }
            private set
            {
                // Every replacement, including a set to null, calls Release on the previous object
                // first. When the handler already holds this lock, the setter takes it again,
                // which C# Monitor locks allow on the same thread.
                lock (_contentObjectLock)
                {
                    _runtimeContentObject?.Release();
                    _runtimeContentObject = value;
                }
            }
        }

        public event EventHandler<ValueChangedEventArgs<TContentType>> ContentChanged;

        public void Destroy()
        {
            // Setting null releases the held object without raising ContentChanged; after this the
            // observer no longer reacts to the model.
            RuntimeContentObject = null;
            RuntimeContentModel.ContentChanged -= HandleRuntimeContentModelContentChanged;
        }

        #endregion

        #region Private Methods and Properties

        /// <summary>
        /// Never changes; following a different id needs a new observer.
        /// </summary>
        private readonly Guid _targetId;
        private TContentType _runtimeContentObject;
        private readonly object _contentObjectLock = new object();

        private TContentType GetContentObject(Guid contentObjectId)
        {
            return (TContentType) RuntimeContentModel.GetInstance(contentObjectId, true);
        }

        private void HandleRuntimeContentModelContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Added items are content objects. Only the first item whose ID matches is
                    // handled, and then the method returns.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var newInstance = (RuntimeContentObject) e.NewItems[i];
                        if (newInstance.ID != _targetId)
                            continue;
                        TContentType oldInstanceCopy;
                        TContentType newInstanceCopy;
                        lock (_contentObjectLock)
                        {
                            oldInstanceCopy = _runtimeContentObject;
                            // The object is fetched from the model again by its id rather than
                            // taken from the event, and the setter releases the one it replaces.
                            RuntimeContentObject = GetContentObject(newInstance.ID);
                            newInstanceCopy = _runtimeContentObject;
                        }
                        // The event is raised outside the lock. The old reference it carries has
                        // already had Release called on it by the setter.
                        ContentChanged?.Invoke(this,
                            new ValueChangedEventArgs<TContentType>(oldInstanceCopy,
                                newInstanceCopy));
                        return;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (var i = 0; i < e.OldItems.Count; i++)
                    {
                        // Removed items arrive as Guids, not as objects, so they are compared with
                        // the target id directly.
                        var oldInstanceId = (Guid) e.OldItems[i];
                        if (oldInstanceId != _targetId)
                            continue;
                        TContentType oldInstanceCopy;
                        lock (_contentObjectLock)
                        {
                            oldInstanceCopy = _runtimeContentObject;
                            RuntimeContentObject = null;
                        }
                        ContentChanged?.Invoke(this,
                            new ValueChangedEventArgs<TContentType>(oldInstanceCopy,
                                null));
                        return;
                    }
                    break;
                // A Reset clears the held object whether or not the target was affected. It still
                // raises the event when nothing was held, with both old and new null.
                case NotifyCollectionChangedAction.Reset:
                    TContentType oldObjectCopy;
                    lock (_contentObjectLock)
                    {
                        oldObjectCopy = _runtimeContentObject;
                        RuntimeContentObject = null;
                    }
                    ContentChanged?.Invoke(this, new ValueChangedEventArgs<TContentType>(oldObjectCopy, null));
                    break;
                default:
                    // Replace, Move and any other action throw ArgumentOutOfRangeException from
                    // inside the model's event handler.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
