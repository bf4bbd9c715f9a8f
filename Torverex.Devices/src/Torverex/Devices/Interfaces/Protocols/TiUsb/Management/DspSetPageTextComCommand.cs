/*
 * Replaces the text of the page with the given id through DspSetPageText. Both strings are passed
 * by ref, and nothing happens when the manager or its ComInterface is null.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DspSetPageTextComCommand : TiUsbManagerComCommand
    {
        private string _pageId;
        private string _text;

        public DspSetPageTextComCommand(string pageId, string text)
        {
            _text = text;
            _pageId = pageId;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            comUsbManager?.ComInterface?.DspSetPageText(ref _pageId, ref _text);
        }
    }
}
