/*
 * Adapts a .NET Stream to the COM IStream interface so MSHTML's IPersistStreamInit can load a
 * document from it or save one into it. Only Read and Write do work: each copies between the
 * unmanaged buffer MSHTML passes in and a temporary managed array, then forwards to the wrapped
 * stream. Every other IStream member throws NotSupportedException.
 */
using System;
using System.IO;

namespace nsBELLATIA.nsWebBrowser
{
    /// <summary>
    /// Zusammenfassung für TCOMStreamFromDataStream.
    /// </summary>
    internal class TCOMStreamFromDataStream : IStream
    {
        /// <summary>
        /// The wrapped stream is neither copied nor closed here; the caller keeps ownership and
        /// closes it after Load or Save returns.
        /// </summary>
        private Stream _sDataStream = null;

        /// <summary>
        /// Always reads into the start of the array; the return value is the count the stream
        /// really delivered, which may be below length.
        /// </summary>
        private int Read(byte[] buffer, int length) {
            return _sDataStream.Read(buffer, 0, length);
        }
        /// <summary>
        /// Reports the full length as written because Stream.Write either writes everything or
        /// throws.
        /// </summary>
        private int Write(byte[] buffer, int length) {
            _sDataStream.Write(buffer, 0, length);
            return length;
        }

        public TCOMStreamFromDataStream(Stream ADataStream){
            if (ADataStream == null)
                throw new ArgumentNullException("ADataStream", "ADataStream darf nicht null sein");
            _sDataStream = ADataStream;
            // Rewinds the stream, so a MemoryStream that has just been written can be handed over
            // without resetting it first; the stream must therefore be seekable.
            _sDataStream.Seek(0, SeekOrigin.Begin);
        }

        #region Implementierung der IStream-Schnittstelle
        /// <summary>
        /// buf is the address of an unmanaged buffer: len bytes are read into a fresh array and
        /// then copied out to that address.
        /// </summary>
        public int Read(int buf, int len) {
          byte[] tmp = new byte[len];
          int intRV = this.Read(tmp, len);
          System.Runtime.InteropServices.Marshal.Copy(tmp, 0, (IntPtr)buf, len);
          return intRV;
        }
        /// <summary>
        /// Copies len bytes from the unmanaged address into a managed array before writing them to
        /// the stream.
        /// </summary>
        public int Write(int buf, int len) {
          byte[] tmp = new byte[len];
          System.Runtime.InteropServices.Marshal.Copy((IntPtr)buf, tmp, 0, len);
          return this.Write(tmp, len);
        }
        /// <summary>
        /// Because Seek is unsupported, the content is only ever read or written from the start in
        /// one forward pass.
        /// </summary>
        public long Seek(long dlibMove, int dwOrigin) {
          throw new NotSupportedException("Methode Seek nicht unterstützt");
        }
        public void SetSize(long libNewSize) {
          throw new NotSupportedException("Methode SetSize nicht unterstützt");
        }
        public long CopyTo(IStream pstm, long cb, long[] pcbRead) {
          throw new NotSupportedException("Methode CopyTo nicht unterstützt");
        }
        public void Commit(int grfCommitFlags) {
          throw new NotSupportedException("Methode Commit nicht unterstützt");
        }
        public void Revert() {
          throw new NotSupportedException("Methode Revert nicht unterstützt");
        }
        public void LockRegion(long libOffset, long cb, int dwLockType) {
          throw new NotSupportedException("Methode LockRegion nicht unterstützt");
        }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) {
          throw new NotSupportedException("Methode UnlockRegion nicht unterstützt");
        }
        public void Stat(int pStatstg, int grfStatFlag) {
            throw new NotSupportedException("Methode Stat nicht unterstützt");
        }
        public IStream Clone() {
          throw new NotSupportedException("Methode Clone nicht unterstützt");
        }
        #endregion
    }
}
