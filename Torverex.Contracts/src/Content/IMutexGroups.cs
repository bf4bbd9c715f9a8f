/*
 * Finds mutex groups and drives them by numeric id; Resume here mirrors Continue on IMutexGroup.
 */
namespace Torverex.Contracts.Content
{
    public interface IMutexGroups
    {
        IMutexGroup[] GetMutexGroups();
        IMutexGroup GetMutexGroupBy(int mutexGroupId);

        void Play(int mutexGroupId);
        void Stop(int mutexGroupId);
        void Pause(int mutexGroupId);
        void Resume(int mutexGroupId);
        void NextSequence(int mutexGroupId);
        void PreviousSequence(int mutexGroupId);
    }
}
