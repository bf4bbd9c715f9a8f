/*
 * Shows an alert text on the stick display through DspShowAlert, passing the maximum show time in
 * milliseconds. The call is skipped when the manager or its ComInterface is null.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DspShowAlertComCommand : TiUsbManagerComCommand
    {
        private string _text;
        private readonly uint _maxShowTimeMs;

        public DspShowAlertComCommand(string text, uint maxShowTimeMs)
        {
            _maxShowTimeMs = maxShowTimeMs;
            _text = text;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            comUsbManager?.ComInterface?.DspShowAlert(ref _text, _maxShowTimeMs);
        }
    }
}
