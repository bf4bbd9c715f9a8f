/*
 * Registers the sequence repository as a singleton under the DistributedRepository type. It makes
 * the repository create ApiSequenceImplementation items, each with this repository as its owner.
 */
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dmx.Content;

namespace Torverex.Automation.Sequences
{
    [SingletonService(typeof(DistributedRepository))]
    public sealed class SequenceRepositoryImplementation : SequenceRepository<ApiSequenceImplementation>
    {
        public SequenceRepositoryImplementation(InstanceRepositoryPool           instanceRepositoryPool,
                                                IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, functionRepositories, false)
        {
        }

        protected override ApiSequenceImplementation Construct(string type, string identifier)
        {
            return new ApiSequenceImplementation(this, type, identifier);
        }
    }
}
