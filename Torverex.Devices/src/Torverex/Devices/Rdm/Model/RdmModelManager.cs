/*
 * Ties a design-time and a run-time RDM model together. The constructor registers itself as
 * manager of the models and subscribes to element changes in the run-time model. When an element
 * is added at run time, it finds the design-time device for the element's fixture identifier and
 * copies that device's stored priority for the element's identifier onto the new element. Dispose
 * unsubscribes and disposes the run-time model but not the design-time one.
 */
using System;

using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Model
{
    public sealed class RdmModelManager : IModelObserver, IDisposable
    {
        #region members

        private bool _disposed;
        private readonly IRdmRunTimeModel      _runtimeModel;
        private readonly RdmDesignTimeModel    _designtimeModel;

        #endregion

        #region Class public

        public RdmModelManager(RdmDesignTimeModel designTimeModel, IRdmRunTimeModel runTimeModel)
        {
            _runtimeModel = runTimeModel;
            _designtimeModel = designTimeModel;
            // The design-time model gets this manager unconditionally.
            DesignTimeModel.ModelManager = this;
            // The run-time model is built before its manager, so it gets the manager here.
            if (runTimeModel is RdmRunTimeModel rdmRunTimeModel && rdmRunTimeModel.ModelManager == null)
            {
                rdmRunTimeModel.ModelManager = this;
            }

            RunTimeModel.RdmElementChanged += OnRdmElementChanged;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops, so the handler is removed and the
            // run-time model disposed only once.
            if (!_disposed)
            {
                _disposed = true;
                RunTimeModel.RdmElementChanged -= OnRdmElementChanged;
                RunTimeModel.Dispose();
            }
        }

        #endregion

        #region Properties public

        public IRdmRunTimeModel RunTimeModel
        {
            get { return _runtimeModel; }
        }

        public RdmDesignTimeModel DesignTimeModel
        {
            get { return _designtimeModel; }
        }

        #endregion

        #region interface IModelObserver

        /// <summary>
        /// These IModelObserver callbacks do nothing, and the two bool members always return true.
        /// </summary>
        public void BeforePrepareModelChange()
        { }

        public void PrepareModelChange()
        { }

        public bool Resynchronize()
        {
            return true;
        }

        public bool PrepareSaveToStream()
        {
            return true;
        }

        public void NotifySaveToStreamCompleted()
        { }

        public void NotifyResynchronizeCompleted()
        { }


        #endregion

        #endregion

        #region Class private

        private void OnRdmElementChanged(object sender, RdmModelElementChangedEventArgs e)
        {
            // Only additions are handled. The key comes from the owning topology element's id and
            // is null for owners that are not devices. A missing device or a missing priority
            // setting leaves the element's priority unchanged.
            if (e.EventType == RdmModelEventType.Added)
            {
                var key = e.ModelElementId.ToFixtureIdentifier();
                if (key != null)
                {
                    var device = DesignTimeModel.GetDesignTimeDevice(key.Value);
                    RdmDesignTimePrioritySetting prioritySetting;
                    if (device != null && device.ReadOnlyPrioritySettings.TryGetValue(e.Identifier, out prioritySetting))
                        e.ModelElement.Priority = prioritySetting.Priority;
                }
            }
        }

        #endregion
    }
}
