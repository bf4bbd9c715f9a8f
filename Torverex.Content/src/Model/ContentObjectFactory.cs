using System;

namespace Torverex.Content.Model {
	/// <summary>
	/// Base class for RuntimeContent object factories.
	/// </summary>
	public abstract class ContentObjectFactory {
		/// <summary>
		/// Set once in the constructor without a null check. Subclasses must create objects of this
		/// type in CreateInstance.
		/// </summary>
		private readonly ContentObjectType manufacturedType;

		/// <summary>
		/// Creates new RuntimeContent Object Factory.
		/// </summary>
		/// <param name="manufacturedType">Type of Content Object, that this object factory creates.</param>
		protected ContentObjectFactory(ContentObjectType manufacturedType) {
			this.manufacturedType = manufacturedType;
		}

		/// <summary>
		/// Type of Content Objects, that this object factory creates.
		/// </summary>
		public ContentObjectType ManufacturedType {
			get {
				return manufacturedType;
			}
		}

		/// <summary>
		/// Creates new instance of RuntimeContentObject.
		/// </summary>
		/// <param name="owner">The owner of newly created instance.</param>
		/// <param name="id">The unique identifier of new Content Object.</param>
		/// <param name="designTimeObjectIdentificator">The pipeline-time identifier of pipeline-time version of this object. Must be convertible to <c>string</c> via ToString method.</param>
		/// <returns>Newly created <see cref="RuntimeContentObject"/>.</returns>
		public abstract RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator);
	}
}
