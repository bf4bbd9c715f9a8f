/*
 * Ratio usage bits: None is 0, Small is 1 and Large is 2, so Small | Large gives 3.
 */
namespace Torverex.Content.Model.PositionMappedEffects
{
    public enum RatioUsages
    {
        None = 0,

        Small = 1,

        Large = 1 << 1
    }
}
