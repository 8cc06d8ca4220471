/*
 * Provides the host-side COM callbacks for the browser: it becomes the control's OLE client site,
 * answers MSHTML's UI-handler queries and is returned as window.external. UpdateClient registers
 * it, after which MSHTML calls TranslateAccelerator for key presses and GetExternal for script
 * access. The same object is set as the document's oncontextmenu handler, which makes MSHTML
 * invoke its DispId 0 member, DispatchDefault. Most interface members are empty or return S_FALSE,
 * leaving the default behaviour in place.
 */
using System;
using System.Runtime.InteropServices;
using mshtml;

namespace nsBELLATIA.nsWebBrowser
{
  public class TWebBrowserExtDisp: IDocHostUIHandler,IOleClientSite, ICustomMethods, stdole.IDispatch
  {
    private TWebBrowserExt _wbeWebBrowser = null;
    public TWebBrowserExtDisp(TWebBrowserExt AWebBrowser) { _wbeWebBrowser = AWebBrowser; }

    public void  UpdateClient(object AOcxObject) {
      IOleObject oOleObject = AOcxObject as IOleObject;
      // Expects the OCX to implement IOleObject; otherwise oOleObject is null and this call throws
      // NullReferenceException.
      oOleObject.SetClientSite(this);
    }

	  /// <summary>
	  /// DispId 0 is the default member, which the document calls when it invokes this object as
	  /// its oncontextmenu handler.
	  /// </summary>
	  [DispId(0)]
    public void DispatchDefault() {
      if(this._wbeWebBrowser.BlockContextMenu) {
        IHTMLDocument2 doc = this._wbeWebBrowser.HTMLDocument;
        if(doc == null) return;
        // The event object lives on whichever window raised it. If the top window has none, the
        // first frame that has one is used, so right-clicks inside frames are cancelled too.
        HTMLWindow2 autowindow = (mshtml.HTMLWindow2)doc.parentWindow;
        if(autowindow.@event == null) {
          for(int i=0; i<doc.frames.length; i++) {
            object o = i;
            HTMLWindow2 framewin = doc.frames.item(ref o) as HTMLWindow2;
            if(framewin != null && framewin.@event != null) {
              autowindow = framewin;
              break;
            }
          }
        }
        if(autowindow.@event == null) return;
        // Stopping the bubbling and setting returnValue to false together suppress the browser's
        // context menu.
        autowindow.@event.cancelBubble = true;
        autowindow.@event.returnValue = false;
      }
    }
    /// <summary>
    /// Script can reach this through window.external, since GetExternal returns this object.
    /// </summary>
    public void windowclosevent() {_wbeWebBrowser.ExecuteWindowCloseEvent();}
   
    #region MSHTML IDocHostUIHandler Members

    public uint ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved) {
      return 1;   // 0 hr = OK, 1 = S_FALSE: show standard dialog
    }
    public void GetHostInfo(ref DOCHOSTUIINFO pInfo) {}
    public void ShowUI(uint dwID, ref object pActiveObject, ref object pCommandTarget, ref object pFrame, ref object pDoc) {}
    public void HideUI() {}
    public void UpdateUI() {}
    public void EnableModeless(int fEnable) {}
    public void OnDocWindowActivate(int fActivate) {}
    public void OnFrameWindowActivate(int fActivate) {}
    public void ResizeBorder(ref tagRECT prcBorder, int pUIWindow, int fRameWindow) {}

    public uint TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID) {
      // 256 is WM_KEYDOWN; any other message returns S_FALSE so the browser handles it normally.
      if (lpMsg.message != 256) return 1;
      // Only the low byte of wParam is kept before it is compared with the key codes.
      lpMsg.wParam = (UIntPtr)(lpMsg.wParam.ToUInt64() & 255);
      // Returning 0 (S_OK) swallows the key. Here that applies to F5, and to Ctrl+N and Ctrl+P
      // below.
      if(lpMsg.wParam == (UIntPtr)(uint)System.Windows.Forms.Keys.F5) return 0;
      // Control.ModifierKeys reads the current modifier state, so N or P are swallowed only while
      // Ctrl is held down.
      if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control) {
        if (lpMsg.wParam == (UIntPtr)(uint)System.Windows.Forms.Keys.N || lpMsg.wParam == (UIntPtr)(uint)System.Windows.Forms.Keys.P) return 0;
      }
      return 1;
    }

    public void GetOptionKeyPath(ref string pchKey, uint dw) {}

    public System.Object GetDropTarget(ref object pDropTarget) {
      return pDropTarget;
    }

    public void GetExternal(out object ppDispatch) {
      // Handing out this object lets page script call its public methods as window.external
      // members.
      ppDispatch = this;
    }

    public uint TranslateUrl(uint dwTranslate, string pchURLIn, ref string ppchURLOut) {
        return 1;
    }

    /// <summary>
    /// Returning null provides no replacement data object for drag-and-drop or the clipboard.
    /// </summary>
    public System.Windows.Forms.IDataObject FilterDataObject(System.Windows.Forms.IDataObject pDO) {
      return null;
    }

    #endregion


    #region MSHTML IOleClientSite Members

    public void SaveObject() {}
    public void GetMoniker(uint dwAssign, uint dwWhichMoniker, ref object ppmk) {}
    /// <summary>
    /// The client site reports itself as its own container.
    /// </summary>
    public void GetContainer(ref object ppContainer) {ppContainer = this;}
    public void ShowObject() {}
    public void OnShowWindow(bool fShow) {}
    public void RequestNewObjectLayout() {}

    #endregion
  }
}
