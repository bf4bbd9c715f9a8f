/*
 * Base for commands that carry typed values: it keeps the values as an array alongside what WGA
 * stores, and subclasses read Values when E sends them.
 */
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
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	internal abstract class PGA<T> : WGA
	{
		protected PGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, T[] values) : base(identifier, port, parameterId)
		{
			// The array is stored as passed, so later changes made by the caller show through
			// Values.
			this.values = values;
		}

		/// <summary>
		/// A single value becomes a one-element array, which is why single-value subclasses send
		/// Values[0].
		/// </summary>
		protected PGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, T value) : this(identifier, port, parameterId, new T[]
		{
			value
		})
		{
		}

		public T[] Values
		{
			get
			{
				return this.values;
			}
		}

		public Type I()
		{
			return typeof(T);
		}

		private readonly T[] values;
	}
}
