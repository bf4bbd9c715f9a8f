/*
 * Hooks around a model change, a resynchronize and a save to a stream. Resynchronize and
 * PrepareSaveToStream return bool.
 */
namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    public interface IModelObserver
    {
        void BeforePrepareModelChange();
        void PrepareModelChange();
        bool Resynchronize();
        void NotifyResynchronizeCompleted();
        bool PrepareSaveToStream();
        void NotifySaveToStreamCompleted();
    }
}
