using System.Collections.Generic;
using System.Threading;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Collects the objects of all distributed repositories that provide one function (an interface), whatever repository they stand in.
    /// Distributed repositories hand every object they create or delete to each function repository they receive.
    /// </summary>
    public abstract class FunctionRepository
    {
        /// <summary>
        /// Adds the object if it provides the function of this repository.
        /// </summary>
        internal abstract void AddObject(DistributedObject distributedObject);

        /// <summary>
        /// Removes the object if this repository holds it.
        /// </summary>
        internal abstract void RemoveObject(DistributedObject distributedObject);
    }

    /// <summary>
    /// Collects the objects of all distributed repositories that implement <typeparamref name="TFunctionType"/>.
    /// </summary>
    /// <typeparam name="TFunctionType">The function (interface) the objects provide</typeparam>
    public abstract class FunctionRepository<TFunctionType> : FunctionRepository where TFunctionType : class
    {
        #region Fields
        private readonly object _changeLock = new object();
        private volatile List<TFunctionType> _objects = new List<TFunctionType>();
        private volatile bool _isChanging;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the objects providing the function. The list is replaced, never changed, so it can be read while objects come and go.
        /// </summary>
        public IReadOnlyList<TFunctionType> Objects => _objects;

        /// <summary>
        /// Gets whether the list of objects is being changed right now.
        /// </summary>
        protected bool IsChanging => _isChanging;
        #endregion

        #region Methods
        internal override void AddObject(DistributedObject distributedObject)
        {
            if (distributedObject is TFunctionType functionObject)
            {
                Change(list =>
                {
                    if (!list.Contains(functionObject))
                    {
                        list.Add(functionObject);
                    }
                });
            }
        }

        internal override void RemoveObject(DistributedObject distributedObject)
        {
            if (distributedObject is TFunctionType functionObject)
            {
                Change(list => list.Remove(functionObject));
            }
        }

        private void Change(System.Action<List<TFunctionType>> change)
        {
            int count;
            lock (_changeLock)
            {
                _isChanging = true;
                try
                {
                    OnBeforeItemChange();
                    var newList = new List<TFunctionType>(_objects);
                    change(newList);
                    _objects = newList;
                    count = newList.Count;
                }
                finally
                {
                    _isChanging = false;
                }
            }
            OnAfterItemChange(count);
        }

        /// <summary>
        /// Called before the list of objects changes.
        /// </summary>
        protected virtual void OnBeforeItemChange()
        {
        }

        /// <summary>
        /// Called after the list of objects changed.
        /// </summary>
        /// <param name="objectsCount">The number of objects now in the list</param>
        protected virtual void OnAfterItemChange(int objectsCount)
        {
        }
        #endregion
    }
}
