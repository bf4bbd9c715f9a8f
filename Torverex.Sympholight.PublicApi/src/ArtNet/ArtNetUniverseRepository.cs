using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dmx.ArtNet;

namespace Torverex.Sympholight.PublicApi.ArtNet
{
	/// <summary>
	/// Repository that automatically discovers ArtNet universes.
	/// </summary>
	[SingletonService([typeof(DistributedRepository)])]
	public sealed class ArtNetUniverseRepository: ArtNetUniverseRepository<ArtNetUniverse>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ArtNetUniverseRepository"/> class.
		/// </summary>
		/// <param name="instanceRepositoryPool">Instance repository pool.</param>
		/// <param name="functionRepositories">Collection of function repositories.</param>
		public ArtNetUniverseRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories) : base(instanceRepositoryPool, functionRepositories, false)
		{
		}

		/// <summary>
		/// Constructs a universe from the specified type and identifier.
		/// </summary>
		/// <param name="type">Universe type.</param>
		/// <param name="identifier">Universe identifier.</param>
		/// <returns>Created instance or 'null'.</returns>
		protected override ArtNetUniverse Construct(string type, string identifier)
		{
			// Every identifier is accepted here, unlike the device repository, which rejects
			// identifiers that are not numeric.
			return new ArtNetUniverse(this, type, identifier);
		}
	}
}
