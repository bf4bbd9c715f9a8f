/*
 * Models one Art-Net universe as a distributed object with five values registered in the
 * constructor and read through getters: address, number, data length, direction and a linked
 * universe Guid. SendCustomDmx only forwards its name and arguments to InvokeEverywhere. ToString
 * formats the number and address for display.
 */
using Torverex.DistributedData;
using System;
using System.Net;

namespace Torverex.Model.Dmx.ArtNet;

public class ArtNetUniverse : DistributedObject
{
    #region Constructor

    public ArtNetUniverse(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
    {
        UnicastIpProperty = RegisterProperty<uint>("UnicastIp", 0);
        UniverseIdProperty = RegisterProperty<int>("UniverseId", -1);
        DataLengthProperty = RegisterProperty<int>("DataLength", 512);
        IsInputProperty = RegisterProperty<bool>("IsInput", false);
        SympholightUniverseProperty = RegisterProperty<Guid>("SympholightUniverse", Guid.Empty);
    }

    #endregion Constructor

    #region Properties

    public uint UnicastIp => UnicastIpProperty.Value;

    public int UniverseId => UniverseIdProperty.Value;

    public int DataLength => DataLengthProperty.Value;

    public bool IsInput => IsInputProperty.Value;

    public Guid SympholightUniverse => SympholightUniverseProperty.Value;

    protected IDistributedObjectProperty<int> DataLengthProperty;
    protected IDistributedObjectProperty<bool> IsInputProperty;
    protected IDistributedObjectProperty<Guid> SympholightUniverseProperty;
    protected IDistributedObjectProperty<uint> UnicastIpProperty;
    protected IDistributedObjectProperty<int> UniverseIdProperty;

    #endregion Properties

    #region Methods

    public virtual void SendCustomDmx(byte startByte, byte[] data)
    {
        InvokeEverywhere(nameof(SendCustomDmx), startByte, data);
    }

    public override string ToString()
    {
        // IPAddress reads the number in network byte order, so on a little-endian machine a
        // UnicastIp of 0x0100A8C0 prints as 192.168.0.1.
        return string.Format("ArtNet Universe {0} for {1}", UniverseId, new IPAddress(UnicastIp));
    }

    #endregion Methods
}
