namespace A
{
	/// <summary>
	/// Stand-in for the hidden-string getter UMM. The texts are not restored: each key yields a
	/// placeholder made from the key, the same key always the same placeholder.
	/// </summary>
	internal static class UMM
	{
		internal static string K(int key)
		{
			return "str_" + key;
		}
	}
}
