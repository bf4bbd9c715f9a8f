/*
 * Mutable holder of five double values, each set to -1.0 before any assignment.
 */
namespace Torverex.Dali.Internal
{
  internal sealed class ValueSet
  {
    internal double Value1 = -1.0;

    internal double Value2 = -1.0;

    internal double Value3 = -1.0;

    internal double Value4 = -1.0;

    internal double Value5 = -1.0;

    public ValueSet() : base()
    {
    }
  }
}
