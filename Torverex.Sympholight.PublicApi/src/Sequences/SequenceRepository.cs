using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dmx.Content;

namespace Torverex.Sympholight.PublicApi.Sequences
{
    /// <summary>
    /// Represents a repository for managing <see cref="ApiSequence"/> instances.
    /// </summary>
    [SingletonService(typeof(DistributedRepository))]
    public sealed class SequenceRepository : SequenceRepository<ApiSequence>
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of the <see cref="SequenceRepository"/> class.
        /// </summary>
        /// <param name="instanceRepositoryPool"></param>
        /// <param name="functionRepositories"></param>
        /// <remarks>
        /// This constructor is called by <see cref="InstanceRepositoryPool"/>
        /// to create instances of the repository.
        /// </remarks>
        public SequenceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, functionRepositories, false)
        {
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Constructs an instance of the <see cref="ApiSequence"/> class.
        /// </summary>
        /// <param name="type">The type of the instance.</param>
        /// <param name="identifier">The identifier of the instance.</param>
        /// <returns>An instance of the <see cref="ApiSequence"/> class.</returns>
        /// <remarks>
        /// This method is called by the <see cref="DistributedRepository"/> class
        /// when an instance of the derived class must be created.
        /// </remarks>
        protected override ApiSequence Construct(string type, string identifier)
        {
            // Every instance in this repository is an ApiSequence bound to this owner, which the
            // controller relies on when it calls playback methods.
            return new ApiSequence(this, type, identifier);
        }

        #endregion
    }
}
