/*
 * Kinds of value a DALI group block action targets; Ignore is 0 and therefore the default.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    public enum DaliGroupBlockActionType
    {
        Ignore,
        DimmingCurve,
        LightLevel,
        ColorTemperature,
        ColorHsl,
        HarvestingId,
        SceneNo,
        FadeTime,
        FadeRate
    }
}
