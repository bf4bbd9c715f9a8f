/*
 * Describes one sensor that a device reports: its identifier, measured quantity, unit, scale,
 * expected ranges and a description. RdmDevice holds a list of these in a distributed list
 * property. The DataMember orders fix the field sequence for data contract serialization.
 * SensorType names the quantity as a byte code, with display text in Description attributes.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Torverex.Model.Devices.Rdm;

[DataContract]
public struct SensorDefinitionData
{
    /// <summary>
    /// In a default instance the string properties are null, not empty.
    /// </summary>
    [DataMember(Order = 0)]
    public string Identifier { get; set; }

    [DataMember(Order = 1)]
    public SensorType SensorType { get; set; }

    [DataMember(Order = 2)]
    public string Unit { get; set; }

    /// <summary>
    /// A default instance has a ScaleFactor of 0, not 1.
    /// </summary>
    [DataMember(Order = 3)]
    public double ScaleFactor { get; set; }

    /// <summary>
    /// The range and normal bounds are nullable, so each side can be absent on its own; in a
    /// default instance all four are null.
    /// </summary>
    [DataMember(Order = 4)]
    public double? RangeMin { get; set; }

    [DataMember(Order = 5)]
    public double? RangeMax { get; set; }

    [DataMember(Order = 6)]
    public double? NormalMin { get; set; }

    [DataMember(Order = 7)]
    public double? NormalMax { get; set; }

    [DataMember(Order = 8)]
    public string Description { get; set; }
}

/// <summary>
/// The codes run without gaps from 0x00 to 0x20, 33 members in all.
/// </summary>
public enum SensorType : byte
{
    [Description("Temperature")]
    Temperature = 0x00,
    [Description("Voltage")]
    Voltage = 0x01,
    [Description("Current")]
    Current = 0x02,
    [Description("Frequency")]
    Frequency = 0x03,
    [Description("Resistance")]
    Resistance = 0x04,
    [Description("Power")]
    Power = 0x05,
    [Description("Mass")]
    Mass = 0x06,
    [Description("Length")]
    Length = 0x07,
    [Description("Area")]
    Area = 0x08,
    [Description("Volume")]
    Volume = 0x09,
    [Description("Density")]
    Density = 0x0A,
    [Description("Velocity")]
    Velocity = 0x0B,
    [Description("Acceleration")]
    Acceleration = 0x0C,
    [Description("Force")]
    Force = 0x0D,
    [Description("Energy")]
    Energy = 0x0E,
    [Description("Pressure")]
    Pressure = 0x0F,
    [Description("Time")]
    Time = 0x10,
    [Description("Angle")]
    Angle = 0x11,
    [Description("Position X")]
    PositionX = 0x12,
    [Description("Position Y")]
    PositionY = 0x13,
    [Description("Position Z")]
    PositionZ = 0x14,
    [Description("Angular Velocity")]
    AngularVelocity = 0x15,
    [Description("Luminous Intensity")]
    LuminousIntensity = 0x16,
    [Description("Luminous Flux")]
    LuminousFlux = 0x17,
    [Description("Illuminance")]
    Illuminance = 0x18,
    [Description("Chrominance Red")]
    ChrominanceRed = 0x19,
    [Description("Chrominance Green")]
    ChrominanceGreen = 0x1A,
    [Description("Chrominance Blue")]
    ChrominanceBlue = 0x1B,
    [Description("Contacts")]
    Contacts = 0x1C,
    [Description("Memory")]
    Memory = 0x1D,
    [Description("Items")]
    Items = 0x1E,
    [Description("Humidity")]
    Humidity = 0x1F,
    [Description("Counter 16Bit")]
    Counter16Bit = 0x20,
}
