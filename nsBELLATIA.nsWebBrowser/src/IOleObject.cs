using System.Runtime.InteropServices;

namespace nsBELLATIA.nsWebBrowser
{
  /// <summary>
  /// Nur SetClientSite wird gebraucht; es ist der erste Member der COM-vtable von IOleObject.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("00000112-0000-0000-C000-000000000046")]
  internal interface IOleObject
  {
    void SetClientSite(IOleClientSite pClientSite);
  }
}
