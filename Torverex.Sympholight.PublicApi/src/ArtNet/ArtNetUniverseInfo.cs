using System.Net;

namespace Torverex.Sympholight.PublicApi.ArtNet
{
	/// <summary>
	/// ArtNet universe information.
	/// </summary>
	public class ArtNetUniverseInfo
	{
		private readonly Torverex.Model.Dmx.ArtNet.ArtNetUniverse _universe;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArtNetUniverseInfo"/> class.
		/// </summary>
		/// <param name="universe">ArtNet universe instance.</param>
		public ArtNetUniverseInfo(Torverex.Model.Dmx.ArtNet.ArtNetUniverse universe)
		{
			_universe = universe;
		}

		/// <summary>
		/// Gets the IP address of the universe.
		/// </summary>
		public string UnicastIp => new IPAddress(_universe.UnicastIp).ToString();

		/// <summary>
		/// Gets the universe identifier.
		/// </summary>
		public int UniverseId => _universe.UniverseId;

		/// <summary>
		/// Gets the length of the data.
		/// </summary>
		public int DataLength => _universe.DataLength;

		/// <summary>
		/// Whether this is an input universe.
		/// </summary>
		public bool IsInput => _universe.IsInput;
	}
}
