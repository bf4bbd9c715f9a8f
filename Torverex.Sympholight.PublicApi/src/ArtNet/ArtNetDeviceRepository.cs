using System.Collections.Generic;
using System.Globalization;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dmx.ArtNet;

namespace Torverex.Sympholight.PublicApi.ArtNet
{
	/// <summary>
	/// Repository that automatically discovers and controls ArtNet devices.
	/// </summary>
	[SingletonService([typeof(DistributedRepository)])]
	public sealed class ArtNetDeviceRepository: ArtNetDeviceRepository<ArtNetDevice>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ArtNetDeviceRepository"/> class.
		/// </summary>
		/// <param name="instanceRepositoryPool">Instance repository pool.</param>
		/// <param name="functionRepositories">Collection of function repositories.</param>
		public ArtNetDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories) : base(instanceRepositoryPool, functionRepositories, false)
		{
		}

		/// <summary>
		/// Constructs a device from the specified type and identifier.
		/// </summary>
		/// <param name="type">Device type.</param>
		/// <param name="identifier">Device identifier.</param>
		/// <returns>Created instance or 'null'.</returns>
		protected override ArtNetDevice Construct(string type, string identifier)
		{
			// The identifier must be the device IP as a decimal unsigned integer; any other string
			// gives null and no device is created.
			if (!uint.TryParse(identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint destinationIp))
				return null;

			return new ArtNetDevice(this, type, identifier, destinationIp);
		}
	}
}
