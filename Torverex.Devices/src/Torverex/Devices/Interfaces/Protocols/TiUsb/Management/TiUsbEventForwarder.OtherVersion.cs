using System.Runtime.InteropServices;
using System.Security;
using SympholightCore.TiUsb.Interop;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Forwards TiUsb COM events to another event sink.
    /// </summary>
    [ComVisible(true)]
    [SuppressUnmanagedCodeSecurity]
    internal sealed class TiUsbEventForwarder : ITorverexTiUsbEvent
    {
        /// <summary>
        /// The event sink that receives the forwarded events.
        /// </summary>
        private readonly ITorverexTiUsbEvent _target;

        /// <summary>
        /// Constructs a <see cref="TiUsbEventForwarder"/>.
        /// </summary>
        /// <param name="target">The event sink that receives the forwarded events.</param>
        public TiUsbEventForwarder(ITorverexTiUsbEvent target)
        {
            _target = target;
        }

        /// <summary>
        /// Each event is passed straight to the target with the same arguments. Values the target
        /// writes back through ref parameters are returned to the COM caller.
        /// </summary>
        public void OnBeforeChangeCurrentPage(ref string psPageId, ref string psText)
        {
            _target.OnBeforeChangeCurrentPage(ref psPageId, ref psText);
        }

        public void OnPressDisplayKeyOk(ref string psPageId, ref string psGotoPageId)
        {
            _target.OnPressDisplayKeyOk(ref psPageId, ref psGotoPageId);
        }

        public void OnServiceShutdown()
        {
            _target.OnServiceShutdown();
        }

        public void OnUsbDeviceChange(uint iChangeAction, uint iType, ref string psSerialNo)
        {
            _target.OnUsbDeviceChange(iChangeAction, iType, ref psSerialNo);
        }

        public void OnUsbDeviceFileUpload(uint iId, ref string psSerialNo, int iUploadState, ulong iTransferredSize, ulong iFileSize)
        {
            _target.OnUsbDeviceFileUpload(iId, ref psSerialNo, iUploadState, iTransferredSize, iFileSize);
        }
    }
}
