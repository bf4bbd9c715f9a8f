using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Content.Model {
	/// <summary>
	/// Specifies single method argument
	/// </summary>
	public class ContentObjectMethodArgument {
		/// <summary>
		/// All fields are set once in the constructor. Neither type nor name is checked for null.
		/// </summary>
		private readonly ContentObjectPropertyType type;
		private readonly String name;
		private readonly ContentObjectMethodArgumentDirection direction;
		private readonly String description;

		/// <summary>
		/// Creates new ContentObjectMethodArgument
		/// </summary>
		/// <param name="type">Argument type</param>
		/// <param name="name">Argument name</param>
		/// <param name="direction">Argument direction</param>
		/// <param name="description">Argument description</param>
		public ContentObjectMethodArgument(
			ContentObjectPropertyType type,
			String name,
			ContentObjectMethodArgumentDirection direction = ContentObjectMethodArgumentDirection.In,
			String description = null
		) {
			// When omitted, direction defaults to In, the enum's only member.
			this.type = type;
			this.name = name;
			this.direction = direction;
			this.description = description;
		}

		/// <summary>
		/// Gets argument type
		/// </summary>
		public ContentObjectPropertyType Type {
			get {
				return type;
			}
		}

		/// <summary>
		/// Gets argument name
		/// </summary>
		public String Name {
			get {
				return name;
			}
		}

		/// <summary>
		/// Gets argument direction
		/// </summary>
		public ContentObjectMethodArgumentDirection Direction {
			get {
				return direction;
			}
		}

		/// <summary>
		/// Gets argument description
		/// </summary>
		public String Description {
			get {
				return description;
			}
		}
	}

	/// <summary>
	/// Represents the value containing a DesignTimeContentObjectMethodDescriptor
	/// </summary>
	public sealed class ContentObjectMethodDescPropertyType : AbstractPropertyType<ContentObjectMethodDescriptor> {
		/// <summary>
		/// Holds the design-time object the method descriptor is described by. The descriptor type
		/// itself is fixed by the generic argument.
		/// </summary>
		private readonly DesignTimeContentObject designTimeContentObject;

		/// <summary>
		/// Creates new ContentObjectMethodDescPropertyType
		/// </summary>
		/// <param name="spec"><see cref="DesignTimeContentObject"/> containing a <see cref="DesignTimeContentObjectMethodDescriptor"/></param>
		public ContentObjectMethodDescPropertyType(DesignTimeContentObject spec) {
			designTimeContentObject = spec;
		}

		/// <summary>
		/// Object containing a <see cref="DesignTimeContentObjectMethodDescriptor"/>.
		/// </summary>
		public DesignTimeContentObject DesignTimeContentObject {
			get {
				return designTimeContentObject;
			}
		}
	}

	/// <summary>
	/// Base class describing ContentObject method
	/// </summary>
	public class ContentObjectMethodDescriptor {
		/// <summary>
		/// Name is the key ContentClass uses for method lookup and for its duplicate checks. It
		/// must therefore be unique across a class hierarchy.
		/// </summary>
		private readonly String name;
		private readonly String description;
		private readonly ContentObjectPropertyType returnType;
		private readonly ReadOnlyCollection<ContentObjectMethodArgument> args;

		/// <summary>
		/// Creates new ContentObjectMethodDescriptor
		/// </summary>
		/// <param name="name">Method name</param>
		/// <param name="arguments">Method arguments sequence</param>
		/// <param name="returnType">Method return value type</param>
		/// <param name="description">Method description</param>
		public ContentObjectMethodDescriptor(
			String name,
			IEnumerable<ContentObjectMethodArgument> arguments,
			ContentObjectPropertyType returnType = null,
			String description = null
		) {
			this.name = name;
			this.description = description;
			this.returnType = returnType;
			// The arguments are copied, so later changes to the caller's sequence do not show
			// here. A null sequence gives an empty list, so Arguments is never null.
			this.args = new ReadOnlyCollection<ContentObjectMethodArgument>(
					arguments != null ? new List<ContentObjectMethodArgument>(arguments) : new List<ContentObjectMethodArgument>());
		}

		/// <summary>
		/// Gets the method name
		/// </summary>
		public String Name {
			get {
				return name;
			}
		}

		/// <summary>
		/// Gets the method description
		/// </summary>
		public String Description {
			get {
				return description;
			}
		}

		/// <summary>
		/// Gets method return value type
		/// </summary>
		public ContentObjectPropertyType ReturnType {
			get {
				return returnType;
			}
		}

		/// <summary>
		/// Gets method arguments sequence
		/// </summary>
		public ReadOnlyCollection<ContentObjectMethodArgument> Arguments {
			get {
				return args;
			}
		}

		public override string ToString() {
			return Name;
		}
	}
}
