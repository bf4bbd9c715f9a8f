/*
 * Names a kind of channel encoding; Equals is not overridden, so two instances compare by
 * reference.
 */
namespace Torverex.OldRenderEngine.Rendering.Data
{
    public sealed class EncodingType
    {
        private readonly string _name;

        public EncodingType(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
