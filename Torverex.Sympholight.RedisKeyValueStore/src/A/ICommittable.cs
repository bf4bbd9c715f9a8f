/*
 * Declares a single Commit operation for types that can commit their state.
 */
namespace A
{
    internal interface ICommittable
    {
        void Commit();
    }
}
