/*
 * Holds the description text for the mutex group ID property.
 */
namespace Torverex.Content.Model
{
	internal class MutexGroupPropertyDescriptions
	{
		public static readonly string MutexGroupId = "The ID of the mutex group.";
	}
}
