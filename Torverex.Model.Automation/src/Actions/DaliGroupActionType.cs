/*
 * Lists the operations a Dali group action can request, with None as the default value.
 */
namespace Torverex.Model.Automation.Actions
{
    public enum DaliGroupActionType
    {
        None,
        Off,
        SceneNumber,
        Luminance,
        Hsl,
        Temperature,
        On
    }
}
