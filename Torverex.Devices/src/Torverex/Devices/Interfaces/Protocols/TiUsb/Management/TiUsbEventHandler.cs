/*
 * Provides a COM-visible ITorverexTiUsbEvent that forwards every callback unchanged to the adapter
 * given at construction. Ref arguments are passed straight through, so changes the adapter makes
 * to them reach the COM caller. SuppressUnmanagedCodeSecurity removes the runtime's stack-walk
 * permission check on unmanaged calls.
 */
using System.Runtime.InteropServices;
using System.Security;
using SympholightCore.TiUsb.Interop;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    [ComVisible(true)]
    [SuppressUnmanagedCodeSecurity]
    internal class TiUsbEventHandler : ITorverexTiUsbEvent
    {
        private readonly ITorverexTiUsbEvent _adapter;

        /// <summary>
        /// The adapter is not checked; a null adapter fails with NullReferenceException at the
        /// first callback.
        /// </summary>
        public TiUsbEventHandler(ITorverexTiUsbEvent adapter)
        {
            _adapter = adapter;
        }

        public void OnBeforeChangeCurrentPage(ref string psPageId, ref string psText)
        {
            _adapter.OnBeforeChangeCurrentPage(ref psPageId, ref psText);
        }

        public void OnPressDisplayKeyOk(ref string psPageId, ref string psGotoPageId)
        {
            _adapter.OnPressDisplayKeyOk(ref psPageId, ref psGotoPageId);
        }

        public void OnServiceShutdown()
        {
            _adapter.OnServiceShutdown();
        }

        public void OnUsbDeviceChange(uint iChangeAction, uint iType, ref string psSerialNo)
        {
            _adapter.OnUsbDeviceChange(iChangeAction, iType, ref psSerialNo);
        }

        public void OnUsbDeviceFileUpload(uint iId, ref string psSerialNo, int iUploadState, ulong iTransferredSize, ulong iFileSize)
        {
            _adapter.OnUsbDeviceFileUpload(iId, ref psSerialNo, iUploadState, iTransferredSize, iFileSize);
        }
    }
}
