namespace Torverex.Devices.DeviceManagement
{
  /// <summary>
  /// A live device that observes its hardware while it is in use; the functional interface
  /// repositories stop the observation when the device's interface goes away.
  /// </summary>
  internal interface ISynchronizedDeviceObserver
  {
    void StopObservation();
  }
}
