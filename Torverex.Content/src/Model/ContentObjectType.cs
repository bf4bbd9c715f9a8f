using System;

namespace Torverex.Content.Model
{
	/// <summary>
	/// Represents the type of a <see cref="DesignTimeContentObject" /> or <see cref="RuntimeContentObject" />
	/// </summary>
	public class ContentObjectType
	{
		private readonly string name;
		private readonly string identifier;
		private readonly ContentClass contentClass;


		public ContentObjectType(string name, string identifier, ContentClass contentClass)
		{
			this.name = name;
			this.identifier = identifier;
			this.contentClass = contentClass;
		}


		/// <summary>Gets the name of the type</summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Gets the unique identifier for the type</summary>
		public string Identifier
		{
			get { return identifier; }
		}

		/// <summary>Gets the class this object belong to</summary>
		public ContentClass ContentClass
		{
			get { return contentClass; }
		}


		/// <summary>
		/// Returns a short description of the <see cref="DesignTimeContentObject" />
		/// </summary>
		/// <param name="designTimeContentObject">The content object to describe</param>
		/// <returns>The short description</returns>
		public virtual string DescribeShort(DesignTimeContentObject designTimeContentObject)
		{
			// This is a reference comparison. An object whose type is a different instance with
			// the same identifier still fails.
			if (designTimeContentObject.Type != this)
			{
				throw new ArgumentException("content object is not of type " + Name, nameof(designTimeContentObject));
			}

			// The base description is only the type name. Subclasses override this to add detail.
			return designTimeContentObject.Type.Name;
		}


		/// <summary>
		/// Returns null for any property that is not an object reference, so callers can fall back
		/// to another description. A filled slot is described by the contained object's own type.
		/// An empty slot gives a placeholder naming the content class.
		/// </summary>
		protected static string DescribeSlotShort(DesignTimeProperty property)
		{
			var refType = property.Description.Type as ObjectRefPropertyType;
			if (refType != null)
			{
				if (property.GetValue() is DesignTimeContentObject containedObject)
				{
					return containedObject.Type.DescribeShort(containedObject);
				}

				return "<empty " + refType.ContentClass.DisplayName + ">";
			}

			return null;
		}


		public override string ToString()
		{
			return $"[{nameof(Torverex.Content)}.{nameof(ContentObjectType)} Identifier='{Identifier}' Name='{Name}']";
		}
	}
}
