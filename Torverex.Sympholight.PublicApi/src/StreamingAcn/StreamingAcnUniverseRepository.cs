using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dmx.StreamingAcn;

namespace Torverex.Sympholight.PublicApi.StreamingAcn
{
    /// <summary>
    /// Represents a repository for managing <see cref="StreamingAcnUniverse"/> instances.
    /// </summary>
    [SingletonService(typeof(DistributedRepository))]
    public sealed class StreamingAcnUniverseRepository : StreamingAcnUniverseRepository<StreamingAcnUniverse>
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of the <see cref="StreamingAcnUniverseRepository"/> class.
        /// </summary>
        /// <param name="instanceRepositoryPool"></param>
        /// <param name="functionRepositories"></param>
        /// <remarks>
        /// This constructor is called by <see cref="InstanceRepositoryPool"/>
        /// to create instances of the repository.
        /// </remarks>
        public StreamingAcnUniverseRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, functionRepositories, false)
        {
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Constructs an instance of the <see cref="StreamingAcnUniverse"/> class.
        /// </summary>
        /// <param name="type">The type of the instance.</param>
        /// <param name="identifier">The identifier of the instance.</param>
        /// <returns>An instance of the <see cref="StreamingAcnUniverse"/> class.</returns>
        /// <remarks>
        /// This method is called by the <see cref="DistributedRepository"/> class
        /// when an instance of the derived class must be created.
        /// </remarks>
        protected override StreamingAcnUniverse Construct(string type, string identifier)
        {
            // A new wrapper is created for each distributed instance, with this repository as its
            // owner so that changes are tracked under it.
            return new StreamingAcnUniverse(this, type, identifier);
        }

        #endregion
    }
}
