namespace Torverex.Base.Persistence
{
    /// <summary>
    /// Interface for model objects which serialize their context into a persistent model and vice versa.
    /// </summary>
    public interface IModelObserver
    {
        /// <summary>
        /// Is called before the model is scheduled for changes.
        /// </summary>
        void BeforePrepareModelChange();
        /// <summary>
        /// Is called when the model is scheduled to be changed.
        /// </summary>
        void PrepareModelChange();
        /// <summary>
        /// Is called to check if the model is able to resynchronize with the persistent model representation.
        /// </summary>
        /// <returns>Indication whether Resynchronization is possible</returns>
        bool Resynchronize();
        /// <summary>
        /// Is called when resynchronization is completed.
        /// </summary>
        void NotifyResynchronizeCompleted();
        /// <summary>
        /// Is called to check if the model observer is able to write all data into the model representation.
        /// </summary>
        /// <returns>Indication whether it is save to model.</returns>
        bool PrepareSaveToStream();
        /// <summary>
        /// Is called when saving to stream completed.
        /// </summary>
        void NotifySaveToStreamCompleted();
    }
}
