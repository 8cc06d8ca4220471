using System.Runtime.InteropServices;

namespace nsBELLATIA.nsWebBrowser
{
  /// <summary>
  /// Die Reihenfolge der Member entspricht der COM-vtable von IOleClientSite.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("00000118-0000-0000-C000-000000000046")]
  internal interface IOleClientSite
  {
    void SaveObject();

    void GetMoniker(uint dwAssign, uint dwWhichMoniker, ref object ppmk);

    void GetContainer(ref object ppContainer);

    void ShowObject();

    void OnShowWindow(bool fShow);

    void RequestNewObjectLayout();
  }
}
