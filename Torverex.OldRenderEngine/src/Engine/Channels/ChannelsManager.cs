using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Channels
{
  #region Class ChannelsManager

  /// <summary>
  /// Provides base functionality for all types of channels managers.
  /// </summary>
  public abstract class ChannelsManager : EngineModule
  {
    #region Private Fields
    private readonly DeviceFunctionClass m_funcClass;
    
    /// <summary>
    /// gets the number of channels that are managed by this channels manager.
    /// </summary>
    public abstract int Count
    {
      get;
      set;
    } 
    #endregion

    /// <summary>
    /// clears all the channel groups of this manager.
    /// </summary>
    public abstract void Clear();

    #region Protected Fields
    /// <summary>
    /// A fresh object per manager, so each manager's key is unique by reference.
    /// </summary>
    private readonly object m_key = new object();
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelsManager"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="funcClass">The function class.</param>
    protected ChannelsManager(string name, DeviceFunctionClass funcClass)
      : base(name)
    {
      m_funcClass = funcClass;
    }
    #endregion

    #region Public Methods

    #region Properties

    public object Key
    {
      get { return m_key; }
    }

    public DeviceFunctionClass FunctionClass
    {
      get { return m_funcClass; }
    } 
    #endregion
    #region Misc

    /// <summary>
    /// clears the manager.
    /// </summary>
    public override void Deinitialize()
    {
      // Deinitializing only clears the groups.
      Clear();
    }

    #endregion
    #endregion
  }

  #endregion
}
