namespace Torverex.Devices.ENet.Protocol
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Hardwareunterhemel des Produktes.
	/// </summary>
	[Flags]
	public enum ENetSympholightHardwareBase : byte
	{
		/// <summary>
		/// Unbekannt.
		/// </summary>
		Unknown = 0x00,

		/// <summary>
		/// Desktop.
		/// </summary>
		[Description("Desktop PC")]
		Desktop = 0x40,

		/// <summary>
		/// Lcue.
		/// </summary>
		[Description("e:cue LCE2")]
		Lce2 = 0x40 + 0x01,

		/// <summary>
		/// Test Adapter UI / Gateway.
		/// </summary>
		[Description("Test Adapter UI")]
		TestAdapterUi = 0x40 + 0x2,

		/// <summary>
		/// Syrovio Fathom UI / Gateway.
		/// </summary>
		[Description("Syrovio Fathom v1 UI / Gateway")]
		FathomUi = 0x40 + 0x3, 
		
		/// <summary>
		/// Server.
		/// </summary>
		[Description("Generic Server")]
		Server = 0x80,

		/// <summary>
		/// Symplight Core S.
		/// </summary>
		[Description("e:cue SYMPL Core S")]
		SymplCoreS = 0x80 + 0x1,

		/// <summary>
		/// Symplight Core M.
		/// </summary>
		[Description("e:cue SYMPL Core M")]
		SymplCoreM = 0x80 + 0x2,

		/// <summary>
		/// Syrovio Fathom Luminaire.
		/// </summary>
		[Description("Syrovio Fathom v1 Luminaire")]
		FathomLuminaire = 0x80 + 0x3
	};

#if REPEAT_OF_007 // repeat of 007's Torverex.Contracts.Internal.NetworkPortConfiguration, left out
	/// <summary>
	/// Art der Netzwerkportkonfiguration
	/// </summary>
	public enum NetworkPortConfiguration : byte
	{
		/// <summary>
		/// Adresse wird per DHCP zugewiesen
		/// </summary>
		DhcpClient = 0x01,
		
		/// <summary>
		/// Statische Netzwerkadresse.
		/// </summary>
		Static = 0x02,
		
		/// <summary>
		/// DHCP, mit automatischer Adresszuweisung.
		/// </summary>
		AutoDhcp = 0x3,
	}
#endif
}
