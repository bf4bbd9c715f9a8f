using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Configuration
{
	/// <summary>
	/// Compares system devices by their name (ordinal), so two objects with the same name count as one.
	/// </summary>
	internal sealed class SystemDeviceNameComparer : IEqualityComparer<ISystemDevice>
	{
		public bool Equals( ISystemDevice x, ISystemDevice y )
		{
			if( ReferenceEquals( x, y ) )
			{
				return true;
			}

			if( x is null || y is null )
			{
				return false;
			}

			return string.Equals( x.Name, y.Name, StringComparison.Ordinal );
		}

		public int GetHashCode( ISystemDevice obj )
		{
			return obj?.Name is null ? 0 : StringComparer.Ordinal.GetHashCode( obj.Name );
		}
	}
}
