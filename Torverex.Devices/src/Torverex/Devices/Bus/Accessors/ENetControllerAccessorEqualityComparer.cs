/*
 * Treats system devices as equal when their IDs are equal. Equals returns false if either side is
 * null, even when both are, and GetHashCode throws NullReferenceException on a null device.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using System.Collections.Generic;

namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class ENetControllerAccessorEqualityComparer : IEqualityComparer<ISystemDevice>
	{
		public bool Equals(ISystemDevice? first, ISystemDevice? second)
		{
			if ((first != null) && (second != null))
				return first.ID.Equals(second.ID);
			else
				return false;
		}

		public int GetHashCode(ISystemDevice obj)
		{
			return obj.ID.GetHashCode();
		}
	}
}
