using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.TypeDefinitions;

namespace Torverex.OldRenderEngine.Repository
{
    public abstract partial class BlendedEffect
    {
        /// <summary>
        /// The stored arrangement property once created (the namespace offers no typed lookup of
        /// arrangement properties).
        /// </summary>
        private IStoredProperty<LayoutItemArrangement> _arrangementProperty;

        /// <summary>
        /// Position, size and rotation of the effect's area, stored under
        /// <see cref="ArrangementProperty"/>: the first write creates the stored value, later
        /// writes stage it.
        /// </summary>
        public LayoutItemArrangement EffectArragement
        {
            get
            {
                return _arrangementProperty != null ? _arrangementProperty.Value : default(LayoutItemArrangement);
            }
            set
            {
                if (_arrangementProperty != null)
                {
                    _arrangementProperty.SetStageValue(value);
                }
                else
                {
                    _arrangementProperty = _configNamespace.CreateProperty(StoredPropertyType.LayoutItemArrangement.Identifier, ArrangementProperty, value);
                }
            }
        }
    }
}
