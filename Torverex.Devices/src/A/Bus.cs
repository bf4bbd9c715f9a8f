using Torverex.Devices.Configuration.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace A
{
   /// <summary>
   /// Class representing a bus holding named connection points (roles).
   /// </summary>
   internal sealed class Bus : AttributedElement, IBus
   {
      #region data members
      /// <summary>
      /// Holds the collection of roles attached to this instance.
      /// </summary>
      private readonly List<IBusRole> roles = new List<IBusRole>();

      /// <summary>
      /// A wrapped, read-only view of the roles attached to this instance.
      /// </summary>
      private readonly ReadOnlyCollection<IBusRole> readOnlyRoles;
      #endregion

      /// <summary>
      /// Initializes a new instance of the <see cref="Bus"/> class.
      /// </summary>
      /// <param name="hostModel">The logical host of this instance.</param>
      /// <param name="type">The type associated with this instance.</param>
      internal Bus(ISystemModel hostModel, IBusType type)
         : base(hostModel, type, Guid.NewGuid(), null)
      {
         // Base.Type must already be set; it is, because the base constructor runs before this
         // one.
         CreateRoles();

         // Make a read-only view
         readOnlyRoles = roles.AsReadOnly();
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Bus"/> class.
      /// </summary>
      /// <param name="hostModel">The logical host of this instance.</param>
      /// <param name="type">The type associated with this instance.</param>
      /// <param name="id">The logical identifier of this instance.</param>
      internal Bus(ISystemModel hostModel, IBusType type, Guid id)
         : base(hostModel, type, id, null)
      {
         CreateRoles();

         // Make a read-only view
         readOnlyRoles = roles.AsReadOnly();
      }

      /// <summary>
      /// Gets the roles in this bus.
      /// </summary>
      public ReadOnlyCollection<IBusRole> Roles
      {
         get
         {
            return readOnlyRoles;
         }
      }

      /// <summary>
      /// Gets the bus type associated with this instance.
      /// </summary>
      public new IBusType Type
      {
         // Override the return type to be specific on the application program interface.
         get
         {
            return (IBusType)base.Type;
         }
      }

      /// <summary>
      /// Gets the role created for the supplied descriptor.
      /// </summary>
      /// <param name="descriptor">
      /// An object implementing <see cref="IBusRoleDescriptor"/> to initiate search with.
      /// </param>
      /// <returns>An object implementing <see cref="IBusRole"/>, <c>null</c> otherwise.</returns>
      /// <remarks>
      /// The search is based on reference equality of the descriptor.
      /// </remarks>
      public IBusRole GetRole(IBusRoleDescriptor descriptor)
      {
         // Do cheap brute force...
         for (int i = 0; i < roles.Count; i++)
         {
            IBusRole item = roles[i];
            // Matching is by reference, so an equal but separate descriptor instance will not be
            // found.
            if (ReferenceEquals(item.Description, descriptor))
            {
               return item;
            }
         }

         return null;
      }

      /// <summary>
      /// Locates a role (named connection point) in this instance.
      /// </summary>
      /// <param name="name">The name part of the <see cref="IBusRole"/> to locate.</param>
      /// <returns>An object implementing <see cref="IBusRole"/>, <c>null</c> otherwise.</returns>
      public IBusRole FindRole(string name)
      {
         // Do cheap brute force...
         for (int i = 0; i < roles.Count; i++)
         {
            IBusRole item = roles[i];
            // The first role with a matching name wins, and the comparison is ordinal and
            // case-sensitive.
            if (item.Description.Name == name)
            {
               return item;
            }
         }

         return null;
      }

      /// <summary>
      /// Creates role objects for all roles specified in the type.
      /// </summary>
      /// <remarks>
      /// It is assumed that the type has been set when this method is called.
      /// </remarks>
      private void CreateRoles()
      {
         // Create the corresponding number of roles as there are in the bus definition
         foreach (IBusRoleDescriptor descriptor in Type.Roles)
         {
            // One role is created per descriptor, in the order the type gives, so Roles keeps the
            // type's order.
            IBusRole role = new Torverex.Devices.Configuration.BusRole(this, descriptor);

            roles.Add(role);
         }
      }
   }
}
