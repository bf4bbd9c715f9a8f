using System.Collections.Generic;

using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  #region Class ChannelsValues

  public sealed partial class ChannelsValues<TValueType>
  {
    #region Constructors

    /// <summary>
    /// Creates the values of a channels manager, stored on the stage state under the manager's key.
    /// The values array and the group data are set up by <see cref="ChangeMapping"/>.
    /// </summary>
    /// <param name="mgr">the channels manager the values belong to</param>
    public ChannelsValues(GenericChannelsManager<TValueType> mgr)
      : base(mgr.Key)
    {
      m_mgr = mgr;
      m_groups2D = new Dictionary<ChannelGroup<TValueType, Vector2D>, ChannelGroupData<Vector2D>>();
      m_groups3D = new Dictionary<ChannelGroup<TValueType, Vector3D>, ChannelGroupData<Vector3D>>();
    }

    #endregion
  }

  #endregion
}
