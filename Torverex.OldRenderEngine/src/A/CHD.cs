using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
	/// <summary>
	/// The transform effect contract under its short name (see <c>ITransformEffect</c>): <c>T</c>
	/// transforms the given values in place and returns them.
	/// </summary>
	internal interface CHD<TPositionType, TValueType> : IPositionDependentEffect<TPositionType>, IEffect
	{
		IValueBuffer<TValueType> T(long position, long length, int startChannel, IValueBuffer<TValueType> buffer);
	}
}
