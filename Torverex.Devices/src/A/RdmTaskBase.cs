using Torverex.Base.Utils;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace A
{
	internal abstract class RdmTaskBase
	{
		protected RdmTaskBase()
		{
			this.id = Guid.NewGuid();
		}

		public abstract bool CanExecute();

		public abstract bool Run();

		public Guid Id
		{
			get
			{
				return this.id;
			}
		}

		public override bool Equals(object obj)
		{
			return this.I(obj as RdmTaskBase);
		}

		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		public static bool I(RdmTaskBase left, RdmTaskBase right)
		{
			return object.Equals(left, right);
		}

		public static bool K(RdmTaskBase left, RdmTaskBase right)
		{
			return !object.Equals(left, right);
		}

		public bool I(RdmTaskBase other)
		{
			// Here == is a reference check because the type defines no operator ==, and a null
			// other returns false.
			return this == other || (other != null && this.Id.Equals(other.Id));
		}

		private readonly Guid id;
	}
}
