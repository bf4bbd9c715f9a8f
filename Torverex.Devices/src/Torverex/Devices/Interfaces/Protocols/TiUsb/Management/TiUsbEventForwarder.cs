/*
 * COM-visible implementation of ITorverexTiUsbEvent that passes each callback unchanged to the
 * target given at construction. Because the ref arguments are passed straight through, any value
 * the target assigns to them reaches the COM caller.
 */
using System.Runtime.InteropServices;
using System.Security;
using SympholightCore.TiUsb.Interop;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// ComVisible exposes the type to COM callers, and SuppressUnmanagedCodeSecurity skips the
    /// runtime security stack walk on unmanaged calls.
    /// </summary>
    [ComVisible(true)]
    [SuppressUnmanagedCodeSecurity]
    internal sealed class TiUsbEventForwarder : ITorverexTiUsbEvent
    {
        /// <summary>
        /// Never null-checked, so with a null target every callback throws NullReferenceException.
        /// </summary>
        private readonly ITorverexTiUsbEvent target;

        public TiUsbEventForwarder(ITorverexTiUsbEvent target) => this.target = target;

        public void OnBeforeChangeCurrentPage(ref string psPageId, ref string psText)
        {
            this.target.OnBeforeChangeCurrentPage(ref psPageId, ref psText);
        }

        public void OnPressDisplayKeyOk(ref string psPageId, ref string psGotoPageId)
        {
            this.target.OnPressDisplayKeyOk(ref psPageId, ref psGotoPageId);
        }

        public void OnServiceShutdown() => this.target.OnServiceShutdown();

        public void OnUsbDeviceChange(uint iChangeAction, uint iType, ref string psSerialNo)
        {
            this.target.OnUsbDeviceChange(iChangeAction, iType, ref psSerialNo);
        }

        public void OnUsbDeviceFileUpload(
          uint iId,
          ref string psSerialNo,
          int iUploadState,
          ulong iTransferredSize,
          ulong iFileSize)
        {
            this.target.OnUsbDeviceFileUpload(iId, ref psSerialNo, iUploadState, iTransferredSize, iFileSize);
        }
    }
}
