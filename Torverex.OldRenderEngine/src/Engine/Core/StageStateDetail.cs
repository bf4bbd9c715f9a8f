/*
 * Base for per-state data; it carries the key under which StageState files it and by which a
 * module looks it up again.
 */
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Core
{
  public abstract class StageStateDetail : IStageStateDetail
  {
    #region Private Fields

    private readonly object m_key;
    
    #endregion

    #region Constructors

    protected StageStateDetail(object key)
    {
      m_key = key;
    }

    #endregion

    #region Public Properties

    public object Key
    {
      get { return m_key; }
    }

    #endregion

  }
}
