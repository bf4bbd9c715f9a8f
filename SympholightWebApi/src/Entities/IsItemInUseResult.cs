/*
 * Immutable result carrying one flag that can be set only through the constructor.
 */
namespace SympholightWebApi.Entities
{
    public class IsItemInUseResult
    {
        public IsItemInUseResult(bool isItemInUse)
        {
            IsItemInUse = isItemInUse;
        }
    
        public bool IsItemInUse { get; }
    }
}
