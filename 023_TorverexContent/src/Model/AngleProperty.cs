namespace Torverex.Content.Model;

public static class AngleProperty
{
    /// <summary>
    /// Same instance as SinglePointAngleProperty.Type, not a separate type.
    /// </summary>
    public static readonly ValueTypePropertyType<double> Type = SinglePointAngleProperty.Type;
}
