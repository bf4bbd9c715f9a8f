/*
 * Holds an ordered list of elements that is not changed after construction: each editing method
 * copies the current elements into a new list, applies its change there, and returns a new
 * CollectionPropertyValue, so the original stays as it was. Reads go through the cached Elements
 * view, the enumerators, ToArray and IndexOf, all backed by the same private list. Equals compares
 * elements position by position with two nulls counting as equal, and ToString joins the elements
 * with commas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Torverex.Content.Model {

	/// <summary>
	/// Represents the actual value of a property of type CollectionObjectPropertyType.
	/// </summary>
	/// <typeparam name="T">Type of elements in this collection.</typeparam>
	public sealed class CollectionPropertyValue<T> : IEnumerable<T> {
		private readonly List<T> elements;
		/// <summary>
		/// Built on the first read of Elements and reused afterwards; this stays accurate because
		/// the wrapped list is never modified once the constructor finishes.
		/// </summary>
		private ReadOnlyCollection<T> readOnly;

		/// <summary>
		/// Creates new, empty collection.
		/// </summary>
		public CollectionPropertyValue() {
			elements = new List<T>();
		}

		/// <summary>
		/// Creates new collection, that contains one given element.
		/// </summary>
		/// <param name="element">The element, that is inside the newly created collection.</param>
		public CollectionPropertyValue(T element) {
			elements = new List<T>();
			elements.Add(element);
		}

		/// <summary>
		/// Creates new collection with elements from another collection.
		/// </summary>
		/// <param name="elements">Collection of elements given to the new collection.</param>
		public CollectionPropertyValue(IEnumerable<T> elements) {
			this.elements = new List<T>();
			this.elements.AddRange(elements);
		}

		public CollectionPropertyValue(IEnumerable<T> elements, T element) {
			this.elements = new List<T>();
			this.elements.AddRange(elements);
			this.elements.Add(element);
		}

		public CollectionPropertyValue(IEnumerable<T> elements, IEnumerable<T> moreElements) {
			this.elements = new List<T>();
			this.elements.AddRange(elements);
			this.elements.AddRange(moreElements);
		}

		public ReadOnlyCollection<T> Elements {
			get {
				return readOnly ?? (
					readOnly = elements.AsReadOnly()
					);
			}
		}

		public IEnumerator<T> GetEnumerator() {
			return elements.GetEnumerator();
		}

		public T[] ToArray() {
			return elements.ToArray();
		}

		public CollectionPropertyValue<T> Remove(T value) {
			List<T> temp = new List<T>(elements.Count);
			for (int i = 0; i < elements.Count; i++) {
				T element = elements[i];
				// Null is checked first so Equals is never called on a null element; every
				// matching element is dropped, not just the first, e.g. removing 2 from [1, 2, 2]
				// gives [1].
				if (!(element == null ? value == null : element.Equals(value))) {
					temp.Add(element);
				}
			}
			return new CollectionPropertyValue<T>(temp);
		}

		public CollectionPropertyValue<T> RemoveAt(int index) {
			List<T> temp = new List<T>(elements.Count);
			for (int i = 0; i < elements.Count; i++) {
				T element = elements[i];
				// An index below zero or at or past Count matches no position, so the result is an
				// unchanged copy rather than an exception; ReplaceAt behaves the same way.
				if (i != index) {
					temp.Add(element);
				}
			}
			return new CollectionPropertyValue<T>(temp);
		}

		public CollectionPropertyValue<T> ReplaceAt(int index, T value) {
			List<T> temp = new List<T>(elements.Count);
			for (int i = 0; i < elements.Count; i++) {
				T element = elements[i];
				temp.Add(i == index ? value : element);
			}
			return new CollectionPropertyValue<T>(temp);
		}

		public CollectionPropertyValue<T> ReplaceRange(int startIndex, IList<T> values) {
			int newCapacity = elements.Count + values.Count;
			List<T> temp = new List<T>(newCapacity);
			// Keeps the elements before startIndex, or all of them when startIndex is at or past
			// the end, then adds values, then the tail after startIndex + values.Count. For
			// example, [a, b, c, d] with start 1 and values [x] gives [a, x, c, d], while start 3
			// and values [x, y] gives [a, b, c, x, y].
			temp.AddRange(startIndex < elements.Count
				? elements.Take(startIndex)
				: elements
				);
			temp.AddRange(values);

			if (startIndex + values.Count < elements.Count) {
				temp.AddRange(elements.Skip((startIndex + values.Count)));
			}

			return new CollectionPropertyValue<T>(temp);
		}

		public int IndexOf(T element) {
			return elements.IndexOf(element);
		}

		public CollectionPropertyValue<T> Add(T value) {
			List<T> temp = new List<T>(elements.Count + 1);
			temp.AddRange(elements);
			temp.Add(value);
			return new CollectionPropertyValue<T>(temp);
		}

		public CollectionPropertyValue<T> Add(IEnumerable<T> values) {
			// The capacity is only a starting size; AddRange grows the list as far as values
			// needs.
			List<T> temp = new List<T>(elements.Count + 1);
			temp.AddRange(elements);
			temp.AddRange(values);
			return new CollectionPropertyValue<T>(temp);
		}

		public CollectionPropertyValue<T> Insert(int index, T value) {
			List<T> temp = new List<T>(elements.Count + 1);
			temp.AddRange(elements);
			// List.Insert accepts an index from 0 to Count inclusive, where Count appends, and
			// throws ArgumentOutOfRangeException outside that range.
			temp.Insert(index, value);
			return new CollectionPropertyValue<T>(temp);
		}

		public override bool Equals(object obj) {
			CollectionPropertyValue<T> collectionPropertyValue = obj as CollectionPropertyValue<T>;
			if (collectionPropertyValue != null) {
				var count = this.elements.Count;
				if (collectionPropertyValue.elements.Count == count) {
					for (int i = 0; i < count; i++) {
						if (!(this.elements[i] == null
							? collectionPropertyValue.elements[i] == null
							: this.elements[i].Equals(collectionPropertyValue.elements[i]))) {
							return false;
						}
					}
					return true;
				}
				return false;
			}
			// Reached for null or any other type, so this returns false there.
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode() {
			// Depends only on the element type and count, so equal collections always hash alike,
			// while same-length collections with different contents collide.
			return typeof (T).GetHashCode() + this.elements.Count;
		}

		/// <summary>
		/// Generates string description of this CollectionPropertyValue<T>.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < elements.Count; i++) {
				if (i > 0) {
					builder.Append(", ");
				}
				T element = elements[i];
				// A null element writes nothing but still gets its separator, so [a, null, b]
				// prints with an empty slot between the commas.
				if (element != null) {
					if (element is DesignTimeContentObject) {
						// The cast passes through object because T has no constraint that allows a
						// direct cast.
						builder.Append(((DesignTimeContentObject) (object) element).ID);
					} else if (element is string) {
						builder.Append("\"");
						builder.Append(element as string);
						builder.Append("\"");
					} else {
						builder.Append(element);
					}
				}
			}
			return builder.ToString();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return elements.GetEnumerator();
		}
	}
}
