namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Requests a refresh of all sensor values.
    /// </summary>
    public interface ISymplTraceSensorBox
    {
        void UpdateAllSensorData();
    }
}
