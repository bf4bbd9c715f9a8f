/*
 * Declares the managed view of a COM interface covering service queries, device enumeration,
 * handle-based device I/O (DMX, RDM, dry contacts, direction, versions, info frames), display
 * pages and alerts, and file uploads. Device methods take the 64-bit handle returned by
 * DevOpenDeviceByIndex or DevOpenDeviceBySerialNo, which DevCloseDevice releases, while the Dsp
 * methods take no handle and address pages by string IDs. Every method returns void, so a failing
 * HRESULT from the COM side surfaces as an exception rather than a return code.
 */
namespace SympholightCore.TiUsb.Interop {
    using System.Runtime.InteropServices;


    /// <summary>
    /// The GUID is the interface ID requested from the COM object. With ComImport and no
    /// InterfaceType attribute, the interface is treated as dual and its methods bind to vtable
    /// slots in declaration order, so reordering, inserting or removing a method sends every later
    /// call to the wrong native function.
    /// </summary>
    [GuidAttribute("B7A980F2-4534-45C4-8A91-2EF00064B9E4")]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface ITorverexTiUsbCom {
        
        /// <summary>
        /// Out BSTRs are allocated by the COM side; the marshaler copies each into a managed string
        /// and frees the BSTR.
        /// </summary>
        void GetName([Out] [MarshalAs(UnmanagedType.BStr)] out string psObjectname);
        
        void GetVersion(out uint piMajor, out uint piMinor, out uint piBuild, out uint piSvn);
        
        /// <summary>
        /// Returns a numeric state together with a text message in one call.
        /// </summary>
        void GetServiceState(out uint piServiceState, 
                             [MarshalAs(UnmanagedType.BStr)] out string psTextMessage);
        
        void DevGetDeviceCount(out int piCount);
        
        void DevOpenDeviceByIndex([In] int iIndex, out ulong phHandle);
        
        /// <summary>
        /// The ref string is marshaled only inward, so anything the COM side writes to it is not
        /// copied back to the caller.
        /// </summary>
        void DevOpenDeviceBySerialNo([In] [MarshalAs(UnmanagedType.BStr)] ref string psSerialNo, 
                                     [In] uint iType, out ulong phHandle);
        
        /// <summary>
        /// [In] ref ulong passes the handle by address but only inward, so this call does not clear
        /// or change the caller's handle variable; every Dev method taking phHandle uses this
        /// pattern.
        /// </summary>
        void DevCloseDevice([In] ref ulong phHandle);
        
        void DevGetDeviceType([In] ref ulong phHandle, out uint piType);
        
        void DevGetDeviceSerialNo([In] ref ulong phHandle, 
                                  [MarshalAs(UnmanagedType.BStr)] out string psSerialNo);
        
        /// <summary>
        /// Each buffer travels as a SAFEARRAY of unsigned bytes, and each is paired with its own
        /// universe number, so one call carries two buffers.
        /// </summary>
        void DevSetDmxOut([In] ref ulong phHandle, 
                          [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] ref byte[] pcDmxBuffer1, 
                          [In] uint iUniverse1, 
                          [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] ref byte[] pcDmxBuffer2, uint iUniverse2);
        
        /// <summary>
        /// The COM side allocates the SAFEARRAY and the marshaler copies it into a new managed
        /// array, so its length is whatever the service returns for this port.
        /// </summary>
        void DevGetDmxIn([In] ref ulong phHandle, [In] byte iPort, 
                         [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] out byte[] pcDmxBuffer);
        
        /// <summary>
        /// Sends two RDM buffers in one call, each with its own port number and frame key.
        /// </summary>
        void DevSetRdmOut([In] ref ulong phHandle, 
                          [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] ref byte[] ptSaRdmBuffer1, 
                          [In] ushort iPortNo1, [In] uint iFrameKey1, 
                          [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] ref byte[] ptSaRdmBuffer2, 
                          [In] ushort iPortNo2, [In] uint iFrameKey2);
        
        /// <summary>
        /// Along with the bytes, returns the frame key and a flags word for the received data.
        /// </summary>
        void DevGetRdmIn([In] ref ulong phHandle, [In] byte iPort, 
                         [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] out byte[] pcRdmBuffer, 
                         out uint piFrameKey, out ushort piRdmFlags);
        
        void DevSetDryContactIo([In] ref ulong phHandle, [In] byte iDevice, [In] byte iType, [In] ushort iKey, 
                                [In] uint iBitfield);
        
        /// <summary>
        /// The result flag is an int, not a bool, and is returned alongside the key and bitfield.
        /// </summary>
        void DevGetDryContactIo([In] ref ulong phHandle, [In] byte iDevice, [In] byte iType, 
                                out int pbResultOk, out ushort piKey, out uint piBitfield);
        
        void DevSetDmxDirection([In] ref ulong phHandle, [In] ushort iPort, [In] ushort iMode, [In] uint iTimeoutMs, [In] ushort iExpectedLengthInBytes);
        
        /// <summary>
        /// Reads back the same three values that DevSetDmxDirection takes for a port.
        /// </summary>
        void DevGetDmxDirection([In] ref ulong phHandle, [In] ushort iPort, out ushort piMode, out uint piTimeoutMs, out ushort piExpectedLengthInBytes);
        
        void DevGetVersionCount([In] ref ulong phHandle, out uint piCount);
        
        /// <summary>
        /// iTypeIndex selects one entry; DevGetVersionCount gives the number of entries the device
        /// reports.
        /// </summary>
        void DevGetVersionValue([In] ref ulong phHandle, [In] uint iTypeIndex, [MarshalAs(UnmanagedType.BStr)] 
                                out string psTypeName, out uint piMajor, out uint piMinor, out uint piBuild, 
                                out uint piSvn);
        
        void DevGetInfoFrame([In] ref ulong phHandle, 
                             [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] out byte[] pcSaInfoBuffer);
        
        /// <summary>
        /// Flag arguments are passed as uint rather than bool, and the parent and goto-page
        /// arguments refer to other pages by their string IDs.
        /// </summary>
        void DspAddNewPage([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                           [In] [MarshalAs(UnmanagedType.BStr)] ref string psParentPageId, 
                           [In] [MarshalAs(UnmanagedType.BStr)] ref string psText, 
                           [In] uint iCycleTimeMs, 
                           [In] uint bChildRingNavigate, [In] uint bKeyOkEnabled, 
                           [In] [MarshalAs(UnmanagedType.BStr)] ref string psGotoKeyOkPageId);
        
        void DspDeletePage([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId);
        
        void DspSetPageText([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                            [In] [MarshalAs(UnmanagedType.BStr)] ref string psText);
        
        void DspGetPageText([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                            [MarshalAs(UnmanagedType.BStr)] out string psText);
        
        void DspSetCurrentPage([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId);
        
        void DspGetCurrentPage([MarshalAs(UnmanagedType.BStr)] out string psPageId);
        
        void DspShowAlert([In] [MarshalAs(UnmanagedType.BStr)] ref string psText, 
                          [In] uint iMaxShowTimeMs);
        
        void DspDeleteAllAlerts();
        
        /// <summary>
        /// Method names are kept as spelled, since they must match the interface's member names.
        /// </summary>
        void DspSetKeyOkEnabeld([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                                [In] uint bKeyOkEnabled, 
                                [In] [MarshalAs(UnmanagedType.BStr)] ref string psGotoKeyOkPageId);
        
        void DspGetKeyOkEnabeld([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                                out uint pbKeyOkEnabled, 
                                [MarshalAs(UnmanagedType.BStr)] out string psGotoKeyOkPageId);
        
        void DspSwapPages([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId1, 
                          [In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId2);
        
        /// <summary>
        /// Both upload methods return an id through piId.
        /// </summary>
        void DevUploadFirmware([In] ref ulong phHandle, [In] [MarshalAs(UnmanagedType.BStr)] ref string psSourceFile, 
                               [In] [MarshalAs(UnmanagedType.BStr)] ref string psDestinationFile, 
                               out uint piId);
        
        void DevUploadFile([In] ref ulong phHandle, [In] [MarshalAs(UnmanagedType.BStr)] ref string psSourceFile, 
                           [In] [MarshalAs(UnmanagedType.BStr)] ref string psDestinationFile, out uint piId);
    }
}
