/*
 * Returns a TActionType decision for an existing item versus a conflicting one.
 */
namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    public interface IUserFeedbackProvider<out TActionType>
    {
        TActionType RequestFeedback(object existingItem, object conflictingItem);
    }
}
