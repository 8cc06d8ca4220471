/*
 * Declares the COM IStream interface in vtable order. Read and Write take the buffer as an int
 * address, so a caller must place the buffer where its address fits in 32 bits.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace nsBELLATIA.nsWebBrowser
{
  /// <summary>
  /// Die Reihenfolge der Member entspricht der COM-vtable von IStream.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("0000000C-0000-0000-C000-000000000046")]
  internal interface IStream
  {
    /// <summary>
    /// Without PreserveSig, a failing HRESULT from any member is thrown as an exception, and
    /// SuppressUnmanagedCodeSecurity skips the security stack walk on each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    int Read(int buf, int len);

    [SuppressUnmanagedCodeSecurity]
    int Write(int buf, int len);

    [SuppressUnmanagedCodeSecurity]
    long Seek(long dlibMove, int dwOrigin);

    [SuppressUnmanagedCodeSecurity]
    void SetSize(long libNewSize);

    [SuppressUnmanagedCodeSecurity]
    long CopyTo(IStream pstm, long cb, long[] pcbRead);

    [SuppressUnmanagedCodeSecurity]
    void Commit(int grfCommitFlags);

    [SuppressUnmanagedCodeSecurity]
    void Revert();

    [SuppressUnmanagedCodeSecurity]
    void LockRegion(long libOffset, long cb, int dwLockType);

    [SuppressUnmanagedCodeSecurity]
    void UnlockRegion(long libOffset, long cb, int dwLockType);

    [SuppressUnmanagedCodeSecurity]
    void Stat(int pStatstg, int grfStatFlag);

    [SuppressUnmanagedCodeSecurity]
    IStream Clone();
  }
}
