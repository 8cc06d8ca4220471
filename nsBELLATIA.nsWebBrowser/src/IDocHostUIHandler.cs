/*
 * Declares the COM interface through which an MSHTML document asks its host about context menus,
 * UI activation, accelerators, URL translation and drag-and-drop. Native callers reach each member
 * by its vtable slot, so reordering or removing a member shifts every later call.
 */
using System;
using System.Runtime.InteropServices;
using mshtml;

namespace nsBELLATIA.nsWebBrowser
{
  /// <summary>
  /// Die Reihenfolge der Member entspricht der COM-vtable von IDocHostUIHandler. Die Member, die
  /// ein HRESULT liefern (0 = S_OK, 1 = S_FALSE), geben es mit PreserveSig selbst zurück.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A")]
  internal interface IDocHostUIHandler
  {
    /// <summary>
    /// Returning 0 tells MSHTML that the host handled the menu, so no default menu appears;
    /// returning 1 lets MSHTML show its own.
    /// </summary>
    [PreserveSig]
    uint ShowContextMenu(uint dwID, ref tagPOINT ppt, [MarshalAs(UnmanagedType.IUnknown)] object pcmdtReserved, [MarshalAs(UnmanagedType.IDispatch)] object pdispReserved);

    /// <summary>
    /// Members without PreserveSig turn an exception thrown by a managed implementation into a
    /// failing HRESULT for the native caller.
    /// </summary>
    void GetHostInfo(ref DOCHOSTUIINFO pInfo);

    void ShowUI(uint dwID, ref object pActiveObject, ref object pCommandTarget, ref object pFrame, ref object pDoc);

    void HideUI();

    void UpdateUI();

    void EnableModeless(int fEnable);

    void OnDocWindowActivate(int fActivate);

    void OnFrameWindowActivate(int fActivate);

    void ResizeBorder(ref tagRECT prcBorder, int pUIWindow, int fRameWindow);

    [PreserveSig]
    uint TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID);

    void GetOptionKeyPath([MarshalAs(UnmanagedType.BStr)] ref string pchKey, uint dw);

    object GetDropTarget(ref object pDropTarget);

    void GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);

    /// <summary>
    /// Returning 1 means the URL is left unchanged and ppchURLOut is not used.
    /// </summary>
    [PreserveSig]
    uint TranslateUrl(uint dwTranslate, [MarshalAs(UnmanagedType.BStr)] string pchURLIn, [MarshalAs(UnmanagedType.BStr)] ref string ppchURLOut);

    System.Windows.Forms.IDataObject FilterDataObject(System.Windows.Forms.IDataObject pDO);
  }
}
