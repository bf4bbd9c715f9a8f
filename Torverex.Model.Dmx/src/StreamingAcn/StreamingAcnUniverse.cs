/*
 * Models one streaming ACN universe with the same five registered values and starting values as
 * the Art-Net universe. The constructor registers address, number, data length, direction and a
 * linked universe Guid, and the getters read them. SendCustomDmx passes its name and arguments to
 * InvokeEverywhere.
 */
using Torverex.DistributedData;
using System;

namespace Torverex.Model.Dmx.StreamingAcn;

public class StreamingAcnUniverse : DistributedObject
{
    #region Constructor

    public StreamingAcnUniverse(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
    {
        UnicastIpProperty = RegisterProperty<uint>("UnicastIp", 0);
        // With the -1 starting value, ToString gives "Streaming ACN Universe -1" until a number is
        // set.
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
        // Unlike the Art-Net universe, the text carries only the universe number, not UnicastIp.
        return string.Format("Streaming ACN Universe {0}", UniverseId);
    }

    #endregion Methods
}
