using System;
using System.Collections;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.Properties;
using StackExchange.Redis;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
	/// <summary>
	/// Provides a class for enumerating elements in a <see cref="RedisKeyValueStore"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Redis does not store its data in a format that can be iterated over as easily as it could be in
	/// memory. As such, we need to scan over paged areas of a specified length (<see cref="PageSize"/> by default) in
	/// order to produce the results for us when necessary.
	/// </para>
	/// </remarks>
	internal class RedisKeyValueStoreEnumerator : IEnumerator<IKeyValueStoreEntry<string>>
	{
		/// <summary>
		/// The length of each page of results.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The smaller the number, the more queries will be made. The higher the number, the longer each query takes.
		/// <see cref="PageSize"/> is not necessarily the length of the page: this should not be relied upon.
		/// </para>
		/// </remarks>
		private const int PageSize = 100;

		/// <summary>
		/// Every key returned so far is remembered, because SCAN may repeat keys across batches.
		/// Memory therefore grows with the number of keys.
		/// </summary>
		private readonly HashSet<string> _enumeratedKeys = new HashSet<string>();

		/// <summary>
		/// Accessor for the underlying data store being wrapped.
		/// </summary>
		private readonly IDataStore _dataStore;

		/// <summary>
		/// Flags if the next call to <see cref="MoveNext"/> will be the first call to it.
		/// </summary>
		private bool _isInitialized;

		/// <summary>
		/// The point in the key-space we have scanned up until.
		/// </summary>
		private ulong _cursor;

		/// <summary>
		/// Scanning interval... we use this to track where we are in any "page of a full result".
		/// </summary>
		private IEnumerator<IKeyValueStoreEntry<string>> _page;

		/// <summary>
		/// The current "page".
		/// </summary>
		private IEnumerable<IKeyValueStoreEntry<string>> _pageEnumerable;

		/// <summary>
		/// Initializes an instance of <see cref="RedisKeyValueStoreEnumerator"/> around a specified data store.
		/// </summary>
		/// <param name="dataStore">Underlying data store.</param>
		public RedisKeyValueStoreEnumerator( IDataStore dataStore )
		{
			if ( null == dataStore )
			{
				throw new ArgumentNullException( "dataStore" );
			}

			_dataStore = dataStore;
		}

		/// <inheritdoc />
		public IKeyValueStoreEntry<string> Current => _page?.Current ?? new KeyValueStoreEntry<string>( string.Empty, null );

		object IEnumerator.Current => Current;

		/// <inheritdoc />
		public void Dispose()
		{
			//we don't have anythign in need of disposal here
		}

		/// <inheritdoc />
		public bool MoveNext()
		{
			//if we have a page available, and it hasn't got anythign left in it ...
			if ( null != _pageEnumerable )
			{
				// Go through what is left of the current page before asking for another batch.
				if ( MoveNextInPage() )
				{
					return true;
				}

				_pageEnumerable = null;
			}

			bool retVal;

			// SCAN can return an empty batch while the cursor is not yet 0, so fetching repeats
			// until a key is found or the cursor returns to 0.
			do
			{
				// if we've already got an initial page, but for some reason it returned a total of zero results ...
				if ( _isInitialized && 0ul == _cursor )
				{
					// definitely at the end now!
					return false;
				}

				// we now have an initial page of enumerable results
				_isInitialized = true;

				//get a page of results (might not be as *full* a page as one might expect, but at least after a full
				//call to MoveNext() we should have _some_ results)
				_cursor = _dataStore.GetRange( _cursor, PageSize, out _pageEnumerable );

				// we should now have a "complete" page to work with

				// we need to move to the *next* result for subsequent calls to "Current"
				retVal = MoveNextInPage();
			} while ( !retVal && _cursor != 0ul );

			//if we didn't get something ...
			return retVal;
		}

		/// <summary>
		/// Move on within a page of results, or return false to indicate none are left.
		/// </summary>
		/// <returns>True if next page has something within.</returns>
		private bool MoveNextInPage()
		{
			// if we've not had any results here before ...
			if ( null == _page )
			{
				// get results in a form we can use (internally)
				_page = _pageEnumerable.GetEnumerator();
			}

			// if there isn't another element, we've either gone past the end of the page, or there just wasn't anything to page through
			if ( !_page.MoveNext() )
			{
				// no more result in this page.
				_page = null;

				// _page is cleared so that the next page set in _pageEnumerable gets a fresh
				// enumerator.
				return false;
			}

			if ( _enumeratedKeys.Contains( _page.Current.Key ) )
			{
				// A duplicate key is skipped by recursing into MoveNext, which continues within
				// the same page or fetches the next one.
				return MoveNext();
			}

			//record the key we extracted for future dup checks
			_enumeratedKeys.Add( _page.Current.Key );

			//we did move next in the page without coming back as false, so we must have stuff
			return true;
		}

		/// <inheritdoc />
		public void Reset()
		{
			// cancel our record of keys we've seend before
			_enumeratedKeys.Clear();

			// Resetting the cursor to 0 with _isInitialized false makes the next MoveNext start a
			// new SCAN from the beginning.
			_cursor = 0ul;

			_isInitialized = false;

			_pageEnumerable = null;

			// go back to an empty page
			_page = null;
		}
	}
}
