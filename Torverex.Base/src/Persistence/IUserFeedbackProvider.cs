/*
 * Requests a user's chosen action for an existing versus a conflicting item.
 */
namespace Torverex.Base.Persistence
{
    public interface IUserFeedbackProvider<out TActionType>
    {
        TActionType RequestFeedback(object existingItem, object conflictingItem);
    }
}
