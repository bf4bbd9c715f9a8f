namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// The type names under which the property factory creates stored properties.
	/// </summary>
	public sealed class StoredPropertyType
	{
		public static readonly StoredPropertyType Int = new StoredPropertyType( "LongProperty" );

		public static readonly StoredPropertyType Double = new StoredPropertyType( "DoubleProperty" );

		public static readonly StoredPropertyType Bool = new StoredPropertyType( "BoolProperty" );

		public static readonly StoredPropertyType String = new StoredPropertyType( "StringProperty" );

		public static readonly StoredPropertyType Binary = new StoredPropertyType( "StoredBinaryProperty" );

		public static readonly StoredPropertyType Mac = new StoredPropertyType( "MacProperty" );

		public static readonly StoredPropertyType Guid = new StoredPropertyType( "GuidProperty" );

		public static readonly StoredPropertyType LayoutItemArrangement = new StoredPropertyType( "LayoutItemArrangementProperty" );

		private StoredPropertyType( string identifier )
		{
			Identifier = identifier;
		}

		/// <summary>
		/// Gets the type name passed to <see cref="IStoredPropertyFactory.Create"/>.
		/// </summary>
		public string Identifier { get; }
	}
}
