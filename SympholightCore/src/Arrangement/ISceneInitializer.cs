/*
 * Declares per-effect-type scene initializers that migrate values by an index mapping and touched
 * flags, plus the three patch import actions.
 */
using Torverex.Content.Model;

namespace SympholightCore.Arrangement
{
    internal interface ISceneInitializer
    {
        ContentObjectType EffectType { get; }
        void MigrateValuesAndFill(DesignTimeContentObject scene, int[] oldValueMapping, bool[] isTouched);
        bool HasSufficientContent(DesignTimeContentObject scene, int requiredCount);
    }

    public enum PatchImportAction
    {
        Merge,
        Replace,
        Rename
    }
}
