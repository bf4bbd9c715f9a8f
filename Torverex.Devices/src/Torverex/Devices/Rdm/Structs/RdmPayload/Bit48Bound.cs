namespace Torverex.Devices.Rdm.Structs.RdmPayload
{
	/// <summary>
	/// One 48 bit discovery bound as six bytes, as ByteConversion writes and reads it.
	/// </summary>
	internal struct Bit48Bound
	{
		public Bit48Bound(byte[] bound)
		{
			Bound = bound;
		}

		public byte[] Bound;
	}
}
