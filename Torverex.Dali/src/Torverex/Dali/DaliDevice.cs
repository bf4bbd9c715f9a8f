namespace Torverex.Dali
{
    /// <summary>
    /// A gateway device that hosts DALI instances: holds the instance properties of all its
    /// instances and the instances themselves.
    /// </summary>
    internal partial class DaliDevice : System.IDisposable
    {
        #region · Constructors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="DaliDevice"/> class with an empty property
        /// container and no instances.
        /// </summary>
        public DaliDevice()
        {
            this.Properties = new DaliInstancePropertyContainer();
            this.Instances = new InstancesContainer(this);
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the container of all instance properties of this device.
        /// </summary>
        public DaliInstancePropertyContainer Properties { get; }

        /// <summary>
        /// Gets the instances of this device.
        /// </summary>
        public InstancesContainer Instances { get; }

        #endregion

        #region · Public methods ·

        public virtual void Dispose()
        {
            this.Instances.Dispose();
        }

        #endregion
    }
}
