using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using IBusType = Torverex.Devices.Contracts.Internal.Configuration.Types.IBusType;

namespace Torverex.Devices
{
	/// <summary>
	///     Represents an <see cref="ISystemElement" /> that describes a bus and its connected roles to which a resource can be
	///     bound to.
	/// </summary>
	/// <seealso cref="AttributedElement" />
	/// <seealso cref="IBus" />
	internal sealed class BusElement : AttributedElement, IBus
	{
		/// <summary>
		/// The read-only wrapper is created once over _roles, so callers see the same role list but
		/// cannot change it.
		/// </summary>
		private readonly ReadOnlyCollection<IBusRole> _readOnlyRoles;

		private readonly List<IBusRole> _roles = new List<IBusRole>();

		/// <summary>
		///     Initializes a new instance of the <see cref="BusElement" /> class.
		/// </summary>
		/// <param name="owner">The model that owns this element.</param>
		/// <param name="type">The element type describing this instance.</param>
		internal BusElement(ISystemModel owner, IBusType type) : base(owner, type, Guid.NewGuid(), null)
		{
			// Roles are built from the type before the wrapper is created, one for each role
			// descriptor, in descriptor order.
			InitializeRoles();
			_readOnlyRoles = _roles.AsReadOnly();
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="BusElement" /> class.
		/// </summary>
		/// <param name="owner">The model that owns this element.</param>
		/// <param name="type">The element type describing this instance.</param>
		/// <param name="id">The new descriptors unique identifier.</param>
		internal BusElement(ISystemModel owner, IBusType type, Guid id) : base(owner, type, id, null)
		{
			InitializeRoles();
			_readOnlyRoles = _roles.AsReadOnly();
		}

		/// <summary>
		///     Gets the collection of <see cref="IBusRole" />'s provided by this bus.
		/// </summary>
		/// <inheritdoc />
		public ReadOnlyCollection<IBusRole> Roles
		{
			get { return _readOnlyRoles; }
		}

		/// <summary>
		///     Gets the type describing this element.
		/// </summary>
		/// <inheritdoc cref="IBus.Type" />
		public IBusType Type
		{
			get { return (IBusType) base.Type; }
		}

		/// <summary>
		///     Gets the instance that corresponds to one of the roles described via
		///     <paramref name="descriptor" />.
		/// </summary>
		/// <param name="descriptor">The descriptor of the role to find.</param>
		/// <returns>The role if any; otherwise <see langword="null" />.</returns>
		/// <inheritdoc />
		public IBusRole GetRole(IBusRoleDescriptor descriptor)
		{
			for (var i = 0; i < _roles.Count; i++)
			{
				var role = _roles[i];
				// Descriptors are compared by reference, so an equal but different descriptor
				// instance does not match.
				if (role.Description == descriptor)
				{
					return role;
				}
			}

			return null;
		}

		/// <summary>
		///     Finds and returns the role with the specified <paramref name="name" />.
		/// </summary>
		/// <param name="name">Name of the role to find.</param>
		/// <returns>The role with the name specified; otherwise <see langword="null" />.</returns>
		/// <inheritdoc />
		public IBusRole FindRole(string name)
		{
			for (var i = 0; i < _roles.Count; i++)
			{
				var role = _roles[i];
				// The name comparison is ordinal and case-sensitive, and the first role with that
				// name is returned.
				if (role.Description.Name == name)
				{
					return role;
				}
			}

			return null;
		}

		/// <summary>
		///     Initializes <see cref="Roles" />.
		/// </summary>
		private void InitializeRoles()
		{
			foreach (var roleDescriptor in Type.Roles)
			{
				_roles.Add(new ZMX(this, roleDescriptor));
			}
		}
	}
}
