using System.Collections.Generic;
using System.Linq;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	public static class PartitionExtensions
	{
		/// <summary>
		/// Splits an array into equal chunks
		/// </summary>
		/// <remarks>https://codereview.stackexchange.com/a/123364 </remarks>
		/// <returns>an IEnumerable of equally (apart from the last) sized Arrays</returns>
		public static IEnumerable<T[]> Split<T> (this T[] elements, int chunkSize)
		{
			// Chunk count is rounded up, so 10 elements with chunkSize 4 give chunks of 4, 4 and
			// 2; an empty array yields no chunks.
			for (int i = 0; i < System.Math.Ceiling (((double)elements.Length) / chunkSize); i++)
			{
				// Each chunk is a new array, so changing it leaves the source untouched.
				yield return elements.Skip (chunkSize * i).Take (chunkSize).ToArray ();
			}

		}
	}
}
