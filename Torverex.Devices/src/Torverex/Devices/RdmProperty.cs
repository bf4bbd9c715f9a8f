/*
 * Holds an RDM property's identifier and its attribute list. GetAttribute returns the first
 * attribute whose identifier matches exactly, or null if none does.
 */
namespace Torverex.Devices
{
	using System;
	using System.Collections.Generic;
	using Torverex.Contracts.Rdm;

	internal sealed class RdmProperty : IRdmProperty
	{
		#region Fields
		private readonly string _identifier;
		private readonly IList<IRdmAttribute> _rdmAttributes;
		#endregion

		#region Constructor
		/// <summary>
		/// The list is stored by reference, so later changes to it show through Attributes.
		/// </summary>
		public RdmProperty(string identifier, List<IRdmAttribute> rdmAttributes)
		{
			_identifier = identifier;
			_rdmAttributes = rdmAttributes;
		}
		#endregion

		#region IRdmProperty Members
		public string Identifier
		{
			get { return _identifier; }
		}

		public IList<IRdmAttribute> Attributes
		{
			get { return _rdmAttributes; }
		}

		public IRdmAttribute GetAttribute(string identifier)
		{
			foreach (IRdmAttribute rdmAttribute in Attributes)
			{
				// string.Equals here is ordinal and case-sensitive, so a query differing only in
				// letter case finds nothing.
				if (rdmAttribute.Identifier.Equals(identifier))
					return rdmAttribute;
			}
			return null;
		}
		#endregion
	}
}
