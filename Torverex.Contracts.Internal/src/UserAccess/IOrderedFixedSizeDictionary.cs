/*
 * Dictionary contract whose values must be keyed items. TK is declared in, so it appears only as
 * an input.
 */
namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IOrderedFixedSizeDictionary<in TK, TV> where TV : IKeyedItem
    {
        void Add(TK key, TV value);

        bool TryGetValue(TK key, out TV value);
        
        void Clear();

        bool ContainsKey(TK key);

        TV[] ToArray();
    }
}
