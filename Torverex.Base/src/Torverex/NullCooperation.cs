using Autofac;
using Torverex.Base.Cooperation;
using Torverex.Contracts;



namespace Torverex
{
  /// <summary>
  /// Represents the null implementation of the cooperation service.
  /// </summary>
  internal sealed class NullCooperation : ICooperationServer
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="NullCooperation" /> class.
    /// </summary>
    public NullCooperation()
    {
    }
    #endregion



    #region // Methods
    /// <summary>
    /// Gets a value indicating whether this instance may cooperate with other instances.
    /// </summary>
    public bool ShouldCooperate
    {
      // Always false, so callers checking this never start cooperation.
      get { return false; }
    }
    #endregion


    #region ICooperationServer Members
    /// <summary>
    /// Gets the sync timestamp.
    /// </summary>
    public long Timestamp
    {
      // Always zero, as no synchronization ever happens.
      get { return 0; }
    }

    /// <summary>
    /// Publishes a change by adding it to the database.
    /// </summary>
    /// <param name="synchronizationData">The synchronization data.</param>
    /// <param name="allowMerge">if set to <c>true</c> [allow merge].</param>
    /// <returns>True if the change was an update; false otherwise.</returns>
    public bool PublishChange(ISynchronizationData synchronizationData, bool allowMerge)
    {
      // Do nothing.
      return false;
    }
    #endregion
  }

  /// <summary>
  /// Represents the configuration module for <see cref="NullCooperation"/>.
  /// </summary>
  [AutofacInternalConfigurationModule("shouldn't load")]
  internal sealed class NullCooperationConfigurationModule : Module
  {
    #region // Methods
    /// <summary>
    /// Sets up the configurations for the specified container builder.
    /// </summary>
    /// <param name="builder">The builder.</param>
    protected override void Load(ContainerBuilder builder)
    {
      // PreserveExistingDefaults keeps any ICooperationServer registered earlier as the default,
      // so this one applies only when none exists.
      base.Load(builder);

      builder.RegisterType<NullCooperation>().As<ICooperationServer>().SingleInstance().
              PreserveExistingDefaults();
    }
    #endregion
  }
}
