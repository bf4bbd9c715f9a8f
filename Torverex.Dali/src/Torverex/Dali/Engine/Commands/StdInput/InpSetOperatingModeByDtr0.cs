/*
 * Declares an empty internal class with no base type and no members.
 */
namespace Torverex.Dali.Engine.Commands.StdInput
{
	internal class InpSetOperatingModeByDtr0
	{
	}
}
