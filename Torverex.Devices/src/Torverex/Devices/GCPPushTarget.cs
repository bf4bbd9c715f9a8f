using System.Collections.Generic;
using Torverex.Devices.DataCollection;

namespace Torverex.Devices
{
	/// <summary>
	///     <see cref="Interfaces.IDataCollector" /> implementation that does not push any data.
	/// </summary>
	/// <inheritdoc />
	/// <seealso cref="Interfaces.IDataCollector" />
	/// <seealso cref="DataTarget" />
	internal sealed class GCPPushTarget : DataTarget
	{

		/// <summary>
		///     Initializes a new instance of the <see cref="GCPPushTarget" /> class.
		/// </summary>
		/// <param name="propData">JSON string representing Data Collection target properties.</param>
		internal GCPPushTarget(string propData) : base(propData)
		{
			
		}

		/// <summary>
		///     Does not push any data.
		/// </summary>
		/// <param name="data">Data to send.</param>
		/// <returns>Always <see langword="false" />.</returns>
		/// <inheritdoc />
		public override bool PushData(IReadOnlyCollection<CollectedData> data)
		{
			// Returning false reports every push as not delivered.
			return false;
		}

		/// <summary>
		///     Returns the connection status of this target.
		/// </summary>
		/// <inheritdoc />
		public override string GetConnectionStatus()
		{
			// The status text is fixed because this target has no connection.
			return CXX.E(73064);
		}
	}
}
