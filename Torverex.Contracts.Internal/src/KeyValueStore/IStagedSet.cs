using System.Collections.Generic;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// A set-valued property of a stored object.
	/// </summary>
	public interface IStagedSet
	{
		string RepositoryIdentifier { get; }

		string ObjectIdentifier { get; }

		string NamespaceIdentifier { get; }

		string PropertySetIdentifier { get; }

		/// <summary>
		/// Makes the staged set the active one.
		/// </summary>
		void Commit();

		/// <summary>
		/// Gets the number of elements in the active set.
		/// </summary>
		int Count();
	}

	/// <summary>
	/// A typed set-valued property: changes are staged and written to the store, the active set
	/// changes on commit.
	/// </summary>
	public interface IStagedSet<T> : IStagedSet
	{
		void Add( T element );

		void Remove( T element );

		void Clear();

		/// <summary>
		/// Gets the committed elements.
		/// </summary>
		IEnumerable<T> GetActiveSet();
	}
}
