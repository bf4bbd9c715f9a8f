namespace Torverex.Content.Model.RgbwEffects.Effects
{
    /// <summary>
    /// Content object type of the effects that derive the white channel from a colour and an
    /// intensity effect.
    /// </summary>
    internal sealed class ColorAndIntensityAsWType : ContentObjectType
    {
        public ColorAndIntensityAsWType(string identifier, string name, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }
    }
}
