namespace Torverex.Content.Model;

public static class AngleProperty
{
    /// <summary>
    /// Same instance as AnglePropertyType.Instance, not a separate type.
    /// </summary>
    public static readonly ValueTypePropertyType<double> Type = AnglePropertyType.Instance;
}
