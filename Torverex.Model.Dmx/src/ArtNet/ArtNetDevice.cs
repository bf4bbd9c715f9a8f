/*
 * Models an Art-Net node as a distributed object. The constructor stores the fixed unicast address
 * and registers seven named properties with the base class. It keeps each returned handle in a
 * protected field, which a public getter reads. The four Send and Handle methods do no work
 * themselves: each passes its own name and arguments to InvokeEverywhere, and each is virtual, so
 * a subclass may override it.
 */
using Torverex.DistributedData;
using System;
using System.Collections.Generic;

namespace Torverex.Model.Dmx.ArtNet;

public class ArtNetDevice : DistributedObject
{
    #region Constructor

    public ArtNetDevice(DistributedRepository owner, string type, string identifier, uint unicastIp) : base(owner, type, identifier)
    {
        // UnicastIp is a get-only value set here rather than a registered property, so, unlike the
        // values registered below, it cannot change after construction.
        UnicastIp = unicastIp;

        // Each registration pairs a name with a typed starting value: zero for the numbers and
        // String.Empty for both names.
        FirmwareVersionProperty = RegisterProperty("FirmwareVersion", (ushort)0);
        OemCodeProperty = RegisterProperty("OemCode", (ushort)0);
        StatusFlagsProperty = RegisterProperty("StatusFlags", (byte)0);
        ShortNameProperty = RegisterProperty("ShortName", String.Empty);
        LongNameProperty = RegisterProperty("LongName", String.Empty);
        // The two port universe lists are registered without a starting value and read back as
        // read-only collections.
        InputPortUniversesProperty = RegisterListProperty<ushort>("InputPortUniverses");
        OutputPortUniversesProperty = RegisterListProperty<ushort>("OutputPortUniverses");
    }

    #endregion Constructor

    #region Properties

    public uint UnicastIp { get; }

    public ushort FirmwareVersion => FirmwareVersionProperty.Value;

    public ushort OemCode => OemCodeProperty.Value;

    public byte StatusFlags => StatusFlagsProperty.Value;

    public string ShortName => ShortNameProperty.Value;

    public string LongName => LongNameProperty.Value;

    public IReadOnlyCollection<ushort> InputPortUniverses => InputPortUniversesProperty.Value;

    public IReadOnlyCollection<ushort> OutputPortUniverses => OutputPortUniversesProperty.Value;

    protected readonly IDistributedObjectProperty<ushort> FirmwareVersionProperty;
    protected readonly IDistributedObjectListProperty<ushort> InputPortUniversesProperty;
    protected readonly IDistributedObjectProperty<string> LongNameProperty;
    protected readonly IDistributedObjectProperty<ushort> OemCodeProperty;
    protected readonly IDistributedObjectListProperty<ushort> OutputPortUniversesProperty;
    protected readonly IDistributedObjectProperty<string> ShortNameProperty;
    protected readonly IDistributedObjectProperty<byte> StatusFlagsProperty;

    #endregion Properties

    #region Methods

    public virtual void SendIpProgMessage(byte command, uint ipAddress, uint subnetMask)
    {
        InvokeEverywhere(nameof(SendIpProgMessage), command, ipAddress, subnetMask);
    }

    /// <summary>
    /// Omitted arguments fall back to 0x7f for each switch, null for both names and 0 for command.
    /// swIn and swOut default to 0x7f7f7f7f, which is 0x7f in each of the four bytes.
    /// </summary>
    public virtual void SendAddressMessage(byte bindIndex, byte netSwitch = 0x7f, byte subSwitch = 0x7f, string shortName = null,
        string longName = null, uint swIn = 0x7f7f7f7f, uint swOut = 0x7f7f7f7f, byte command = 0)
    {
        InvokeEverywhere(nameof(SendAddressMessage), bindIndex, netSwitch, subSwitch, shortName, longName, swIn, swOut, command);
    }

    public virtual void SendCustomDmx(ushort universe, byte startByte, byte[] data)
    {
        InvokeEverywhere(nameof(SendCustomDmx), universe, startByte, data);
    }

    public virtual void HandleIpProgReply(uint ipAddress, uint subnetMask, byte status)
    {
        InvokeEverywhere(nameof(HandleIpProgReply), ipAddress, subnetMask, status);
    }

    #endregion Methods
}
