/*
 * Passes the caller-supplied instance type straight to the InpRealInstance base, unlike the
 * push-button class, which fixes it at 0x01, and adds no members of its own.
 */
using Torverex.Dali.Annotations;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Instances
{
	// ReSharper disable once InconsistentNaming
	internal class InpRealUnknownTypeInstance : InpRealInstance
	{
		public InpRealUnknownTypeInstance(byte instanceNo, byte instanceType, [NotNull] DaliRealStdInput parentDevice, DaliDeviceType deviceType)
		: base(instanceNo, instanceType, parentDevice, deviceType)
		{
		}
	}
}
