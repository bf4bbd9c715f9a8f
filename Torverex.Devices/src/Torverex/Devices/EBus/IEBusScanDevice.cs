namespace Torverex.Devices.EBus {
	/// <summary>A device that an EBus scan singled out; see <see cref="EBusScanResult.MainDevice"/>.</summary>
	internal interface IEBusScanDevice {
	}
}
