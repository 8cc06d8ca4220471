/*
 * Declares a COM interface, identified by its GUID, for saving an object's state to a stream and
 * loading it back; InitNew starts fresh state instead of Load.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace nsBELLATIA.nsWebBrowser
{
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("7FD52380-4E07-101B-AE2D-08002B2EC713")]
  internal interface IPersistStreamInit
  {
    /// <summary>
    /// Members follow COM vtable order, so reordering them would break calls.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    void GetClassID(out Guid pClassID);

    /// <summary>
    /// PreserveSig hands back the raw HRESULT instead of throwing, so callers test the int.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [PreserveSig]
    int IsDirty();

    [SuppressUnmanagedCodeSecurity]
    void Load([In, MarshalAs(UnmanagedType.Interface)] IStream pstm);

    [SuppressUnmanagedCodeSecurity]
    void Save([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, bool fClearDirty);

    [SuppressUnmanagedCodeSecurity]
    long GetSizeMax();

    [SuppressUnmanagedCodeSecurity]
    void InitNew();
  }
}
