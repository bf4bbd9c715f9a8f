/*
 * Carries the output time of one stage and a set of details, each filed under its own Key, so each
 * engine module can find its own data in a state.
 */
using System.Collections.Generic;

using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Core
{
  #region Class StageState

  public sealed class StageState : IStageState
  {
    #region Private Fields
    private long m_outputTime; 
    #endregion

    #region Protected Fields
    private readonly Dictionary<object, IStageStateDetail> m_details = new Dictionary<object, IStageStateDetail>(); 
    #endregion

    #region Constructors

    public StageState()
    {
    }
    #endregion

    #region Public Methods

    #region Properties

    public long OutputTime
    {
      get { return m_outputTime; }
      set { m_outputTime = value; }
    } 
    #endregion
    #region Misc
    
    /// <summary>
    /// A detail whose key is already present replaces the old one; a null detail is ignored.
    /// </summary>
    public void SetDetail(IStageStateDetail detail)
    {
      if (detail != null)
        m_details[detail.Key] = detail;
    }

    public bool DeleteDetail(object key)
    {
      return m_details.Remove(key);
    }

    /// <summary>
    /// Returns null when no detail has this key.
    /// </summary>
    public IStageStateDetail FindDetail(object key)
    {            
      IStageStateDetail res;
      if (!m_details.TryGetValue(key, out res))
        return null;
      return res;
    }
    #endregion
    #endregion

  }
  #endregion
}
