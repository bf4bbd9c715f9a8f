/*
 * Rebuilds a scene's "Values" collection for a new slot layout, filling each slot with a copied
 * old value or one of two defaults. A separate check reports whether the collection already holds
 * enough elements.
 */
using Torverex.Content.Model;

namespace SympholightCore.Arrangement
{
    internal sealed class SceneInitializer<TValueType> : ISceneInitializer
    {
        /// <summary>
        /// Default for touched slots that get no old value.
        /// </summary>
        private readonly TValueType _defaultValue;
        /// <summary>
        /// Default for untouched slots that get no old value.
        /// </summary>
        private readonly TValueType _defaultValueUntouched;

        public SceneInitializer(ContentObjectType effectType, TValueType defaultValue, TValueType defaultValueUntouched)
        {
            EffectType = effectType;
            _defaultValue = defaultValue;
            _defaultValueUntouched = defaultValueUntouched;
        }

        public ContentObjectType EffectType { get; }

        /// <summary>
        /// oldValueMapping[i] gives the old index for new slot i, or -1 for none; isTouched is
        /// indexed by the same i, so it must be at least as long.
        /// </summary>
        public void MigrateValuesAndFill(DesignTimeContentObject scene, int[] oldValueMapping, bool[] isTouched)
        {
            var newValues = new TValueType[oldValueMapping.Length];
            var valueProperty = (CollectionDesignTimePropertyBase<TValueType>)scene.FindPropertyByIdentifier("Values"); 
            for (int i = 0; i < oldValueMapping.Length; ++i)
            {
                // Indices past the old count also fall back: mapping [2,-1] over two old elements
                // gives both slots a default.
                if (oldValueMapping[i] != -1 && valueProperty.Value.Elements.Count > oldValueMapping[i])
                {
                    newValues[i] = valueProperty.Value.Elements[oldValueMapping[i]];
                }
                else if (isTouched[i])
                {
                    newValues[i] = _defaultValue;
                }
                else
                {
                    newValues[i] = _defaultValueUntouched;
                }
            }

            // Now push all this data into the collection...
            valueProperty.ReplaceCollection(newValues);
        }

        public bool HasSufficientContent(DesignTimeContentObject scene, int requiredCount)
        {
            var valueProperty = (CollectionDesignTimePropertyBase<TValueType>)scene.FindPropertyByIdentifier("Values");
            // Counts only; it does not inspect the element values.
            return valueProperty.Value.Elements.Count >= requiredCount;
        }
    }
}
