/*
 * Value kinds an MQTT value can be typed as.
 */
namespace Sympholight.Workflow.ViewModel
{
    public enum MqttValueType
    {
        String,
        Bool,
        Int64,
        Double,
        DateTime
    }
}
