/*
 * Command that shows an alert message with a timeout through the manager's COM interface, and does
 * nothing if either is null.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class ShowAlertCommand : TiUsbCommand
    {
        private string message;
        private readonly uint timeout;

        public ShowAlertCommand(string message, uint timeout)
        {
            this.timeout = timeout;
            this.message = message;
        }

        internal override void Execute(TiUsbManager manager)
        {
            manager?.ComInterface?.DspShowAlert(ref this.message, this.timeout);
        }
    }
}
