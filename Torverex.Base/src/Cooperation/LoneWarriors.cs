/*
 * Cooperation server that never cooperates: it reports false, timestamp zero, and every publish
 * attempt returns false.
 */
namespace Torverex.Base.Cooperation
{
  internal sealed class LoneWarriors : ICooperationServer
  {
    public bool ShouldCooperate => false;
    public long Timestamp => 0;
    public bool PublishChange(ISynchronizationData synchronizationData, bool allowMerge)
    {
      return false;
    }
  }
}
