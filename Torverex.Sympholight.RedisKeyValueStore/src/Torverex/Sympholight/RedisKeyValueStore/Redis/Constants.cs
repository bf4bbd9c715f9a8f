namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
	/// <summary>
	/// The scripts that <see cref="RedisRepositoryAccessor"/> runs on the server. Each script
	/// changes the stored object and publishes the change on the repository channel
	/// "rep:&lt;repository&gt;", in the message format that the handlers of the
	/// PublishSubscribe namespace read: a four character prefix, the identifier lengths as
	/// little-endian 32-bit integers, the identifiers separated by '-', then a type tag
	/// ('$' long, '/' double, '!' string, '=' binary, '+' true, '-' false, '.' deleted) and the
	/// value.
	/// </summary>
	/// <remarks>
	/// Layout: hash "typ:&lt;r&gt;" maps each object identifier to its type; hash
	/// "obj:&lt;r&gt;:&lt;o&gt;" holds the properties under "&lt;namespace&gt;:&lt;property&gt;"
	/// as type tag plus value; set "set:&lt;r&gt;:&lt;o&gt;:&lt;namespace&gt;:&lt;set&gt;" holds
	/// the tagged values of a property set, and set "sets:&lt;r&gt;:&lt;o&gt;" names those sets.
	/// Arguments: r repository, t type, i and o object, f namespace, n property or set, v value.
	/// </remarks>
	internal static class Constants
	{
		#region Script Parts

		/// <summary>
		/// Publishes a property message (prefix p, type tag and value x).
		/// </summary>
		private const string PropertyMessage =
			"local function msg(p, x) " +
			"redis.call('PUBLISH', 'rep:' .. @r, p .. struct.pack('<i4<i4<i4', #@o, #@f, #@n) .. @o .. '-' .. @f .. '-' .. @n .. '-' .. x) " +
			"end ";

		private const string SetProperty =
			"local function set(x) " +
			"redis.call('HSET', 'obj:' .. @r .. ':' .. @o, @f .. ':' .. @n, x) " +
			"msg('upd:', x) " +
			"end ";

		private const string AddToSet =
			"local function sadd(x) " +
			"local k = 'set:' .. @r .. ':' .. @o .. ':' .. @f .. ':' .. @n " +
			"redis.call('SADD', k, x) " +
			"redis.call('SADD', 'sets:' .. @r .. ':' .. @o, k) " +
			"msg('sad:', x) " +
			"end ";

		private const string RemoveFromSet =
			"local function srem(x) " +
			"redis.call('SREM', 'set:' .. @r .. ':' .. @o .. ':' .. @f .. ':' .. @n, x) " +
			"msg('srm:', x) " +
			"end ";

		/// <summary>
		/// Deletes the keys of object o of repository r.
		/// </summary>
		private const string DropObject =
			"local function drop(r, o) " +
			"local s = 'sets:' .. r .. ':' .. o " +
			"for _, k in ipairs(redis.call('SMEMBERS', s)) do redis.call('DEL', k) end " +
			"redis.call('DEL', s, 'obj:' .. r .. ':' .. o) " +
			"redis.call('HDEL', 'typ:' .. r, o) " +
			"end ";

		#endregion

		#region Objects

		internal const string CreateObjectScript =
			"redis.call('HSET', 'typ:' .. @r, @i, @t) " +
			"redis.call('PUBLISH', 'rep:' .. @r, 'new:' .. struct.pack('<i4<i4', #@t, #@i) .. @t .. '-' .. @i)";

		internal const string DeleteObjectScript =
			DropObject +
			"drop(@r, @i) " +
			"redis.call('PUBLISH', 'rep:' .. @r, 'del:' .. @i)";

		internal const string DeleteAllObjects =
			DropObject +
			"for _, o in ipairs(redis.call('HKEYS', 'typ:' .. @r)) do drop(@r, o) end " +
			"redis.call('PUBLISH', 'rep:' .. @r, 'clr.')";

		/// <summary>
		/// Publishes the commit of repository r.
		/// </summary>
		internal const string CommitObjectScript =
			"redis.call('PUBLISH', 'rep:' .. @r, 'cmt.')";

		#endregion

		#region Properties

		internal const string SetOneBooleanScript = PropertyMessage + SetProperty + "set('+')";

		internal const string SetZeroBooleanScript = PropertyMessage + SetProperty + "set('-')";

		internal const string SetStringScript = PropertyMessage + SetProperty + "set('!' .. @v)";

		internal const string SetBinaryScript = PropertyMessage + SetProperty + "set('=' .. @v)";

		/// <summary>
		/// The long arrives as its 8 little-endian bytes.
		/// </summary>
		internal const string SetLongScript = PropertyMessage + SetProperty + "set('$' .. @v)";

		/// <summary>
		/// The double arrives as text and is stored as its 8 little-endian bytes.
		/// </summary>
		internal const string SetDoubleScript = PropertyMessage + SetProperty + "set('/' .. struct.pack('<d', tonumber(@v)))";

		internal const string DeletePropertyScript =
			PropertyMessage +
			"redis.call('HDEL', 'obj:' .. @r .. ':' .. @o, @f .. ':' .. @n) " +
			"msg('upd:', '.')";

		#endregion

		#region Property Sets

		internal const string AddOneBooleanToSetScript = PropertyMessage + AddToSet + "sadd('+')";

		internal const string AddZeroBooleanToSetScript = PropertyMessage + AddToSet + "sadd('-')";

		internal const string AddStringToSetScript = PropertyMessage + AddToSet + "sadd('!' .. @v)";

		internal const string AddLongToSetScript = PropertyMessage + AddToSet + "sadd('$' .. @v)";

		internal const string AddDoubleToSetScript = PropertyMessage + AddToSet + "sadd('/' .. struct.pack('<d', tonumber(@v)))";

		internal const string AddBinaryToSetScript = PropertyMessage + AddToSet + "sadd('=' .. @v)";

		internal const string RemoveOneBooleanFromSetScript = PropertyMessage + RemoveFromSet + "srem('+')";

		internal const string RemoveZeroBooleanFromSetScript = PropertyMessage + RemoveFromSet + "srem('-')";

		internal const string RemoveStringFromSetScript = PropertyMessage + RemoveFromSet + "srem('!' .. @v)";

		internal const string RemoveLongFromSetScript = PropertyMessage + RemoveFromSet + "srem('$' .. @v)";

		internal const string RemoveDoubleFromSetScript = PropertyMessage + RemoveFromSet + "srem('/' .. struct.pack('<d', tonumber(@v)))";

		internal const string RemoveBinaryFromSetScript = PropertyMessage + RemoveFromSet + "srem('=' .. @v)";

		#endregion
	}
}
