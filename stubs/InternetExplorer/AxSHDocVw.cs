// Platzhalter für AxSHDocVw.AxWebBrowser, das ActiveX-Browser-Control des Internet Explorers, und
// seine Ereignisse. Der Internet Explorer ist hier nicht vorhanden, und Monos AxHost kann kein
// Fenster anlegen: AxWebBrowser ist daher ein schlichtes Control. Navigate2 tut den Teil des
// Browsers synchron: about:blank als leere Seite, file:// von der Platte, http:// über WebClient,
// das HTML liest HTMLDocumentClass. Die Eingaben eines Benutzers (Klick auf einen Submit-Button,
// Rechtsklick, Taste) sind öffentliche Member, die auch die eigenen Maus- und Tastenhandler aufrufen.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using mshtml;
using nsBELLATIA.nsWebBrowser;

namespace AxSHDocVw
{
  public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);
  public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);
  public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);
  public delegate void DWebBrowserEvents2_NewWindow2EventHandler(object sender, DWebBrowserEvents2_NewWindow2Event e);

  public class DWebBrowserEvents2_BeforeNavigate2Event
  {
    public object uRL;
    public object targetFrameName;
    public object postData;
    public object headers;
    public bool cancel;

    public DWebBrowserEvents2_BeforeNavigate2Event(object uRL, object targetFrameName, object postData, object headers, bool cancel) {
      this.uRL = uRL;
      this.targetFrameName = targetFrameName;
      this.postData = postData;
      this.headers = headers;
      this.cancel = cancel;
    }
  }

  public class DWebBrowserEvents2_NavigateComplete2Event
  {
  }

  public class DWebBrowserEvents2_DocumentCompleteEvent
  {
  }

  public class DWebBrowserEvents2_NewWindow2Event
  {
    public object ppDisp;
    public bool cancel;

    public DWebBrowserEvents2_NewWindow2Event(object ppDisp, bool cancel) {
      this.ppDisp = ppDisp;
      this.cancel = cancel;
    }
  }

  public class AxWebBrowser : Control, ISupportInitialize, IOleObject
  {
    private HTMLDocumentClass _docDocument = null;
    private bool _bBusy = false;
    private SHDocVw.tagREADYSTATE _rsReadyState = SHDocVw.tagREADYSTATE.READYSTATE_UNINITIALIZED;
    private IOleClientSite _ocsClientSite = null;
    private string _sLocationURL = null;

    public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
    public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
    public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
    public event DWebBrowserEvents2_NewWindow2EventHandler NewWindow2;

    public AxHost.State OcxState { get; set; }
    public object Document { get { return _docDocument; } }
    public bool Busy { get { return _bBusy; } }
    public SHDocVw.tagREADYSTATE ReadyState { get { return _rsReadyState; } }
    /// <summary>
    /// Das Automatisierungsobjekt des Browsers ist das Control selbst.
    /// </summary>
    public object Application { get { return this; } }
    public bool RegisterAsBrowser { get; set; }

    public void BeginInit() {}
    public void EndInit() {}

    public object GetOcx() {
      return this;
    }

    void IOleObject.SetClientSite(IOleClientSite pClientSite) {
      _ocsClientSite = pClientSite;
    }

    public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) {
      if("_blank".Equals(TargetFrameName)) {
        OpenNewWindow(URL, PostData, Headers);
        return;
      }
      DWebBrowserEvents2_BeforeNavigate2Event eBefore = new DWebBrowserEvents2_BeforeNavigate2Event(URL, TargetFrameName, PostData, Headers, false);
      if(BeforeNavigate2 != null) BeforeNavigate2(this, eBefore);
      if(eBefore.cancel) return;

      _bBusy = true;
      _rsReadyState = SHDocVw.tagREADYSTATE.READYSTATE_LOADING;
      try {
        _docDocument = new HTMLDocumentClass(LoadContent((string)URL, PostData as byte[], Headers as string));
        _sLocationURL = (string)URL;
      }
      finally {
        _bBusy = false;
        _rsReadyState = SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE;
      }
      if(NavigateComplete2 != null) NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event());
      if(DocumentComplete != null) DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent());
    }

    private void Navigate(object AUrl, object APostData, object AHeaders, object ATargetFrameName) {
      object oFlags = 0;
      Navigate2(ref AUrl, ref oFlags, ref ATargetFrameName, ref APostData, ref AHeaders);
    }

    /// <summary>
    /// NewWindow2 fragt nach dem Browser des neuen Fensters; ohne Abbruch navigiert der Browser,
    /// den ein Handler in ppDisp gesetzt hat. Ein eigenes Fenster legt der Platzhalter nicht an.
    /// </summary>
    private void OpenNewWindow(object AUrl, object APostData, object AHeaders) {
      DWebBrowserEvents2_NewWindow2Event e = new DWebBrowserEvents2_NewWindow2Event(null, false);
      if(NewWindow2 != null) NewWindow2(this, e);
      AxWebBrowser wbTarget = e.ppDisp as AxWebBrowser;
      if(!e.cancel && wbTarget != null && AUrl != null) wbTarget.Navigate(AUrl, APostData, AHeaders, "");
    }

    /// <summary>
    /// Klick auf einen Submit-Button: er wird activeElement, und das Formular geht als
    /// multipart/form-data an seine action, im Ziel-Frame seines target.
    /// </summary>
    public void ClickElement(IHTMLElement AElement) {
      HTMLElementClass el = AElement as HTMLElementClass;
      if(el == null || !HTMLFormElementClass.IsSubmitButton(el)) return;
      HTMLFormElementClass form = el._docOwner.GetElement(el._hnNode.Ancestors("form").FirstOrDefault()) as HTMLFormElementClass;
      if(form == null) return;
      el._docOwner.SetActiveElement(el);
      string strBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
      string strAction = form.Attribute("action");
      Navigate(new Uri(new Uri(_sLocationURL), strAction).AbsoluteUri, form.EncodeMultipart(el, strBoundary),
        "Content-Type: multipart/form-data; boundary=" + strBoundary + "\r\n", form.Attribute("target"));
    }

    /// <summary>
    /// Rechtsklick: window.event ist ein neues Ereignisobjekt, der oncontextmenu-Handler des
    /// Dokuments wird über sein [DispId(0)]-Member aufgerufen. Setzt er returnValue nicht auf
    /// false, wird die Client-Site gefragt; bei S_FALSE zeigt der Browser sein Kontextmenü.
    /// Liefert das gezeigte Menü oder null.
    /// </summary>
    public ContextMenuStrip RightClick(Point APoint) {
      if(_docDocument == null) return null;
      HTMLWindow2Class wnd = (HTMLWindow2Class)_docDocument.parentWindow;
      HTMLEventObjClass evt = new HTMLEventObjClass();
      wnd.@event = evt;
      try {
        object oHandler = _docDocument.oncontextmenu;
        MethodInfo miDefault = oHandler == null ? null : oHandler.GetType().GetMethods().FirstOrDefault(mi => {
          DispIdAttribute attr = (DispIdAttribute)Attribute.GetCustomAttribute(mi, typeof(DispIdAttribute));
          return attr != null && attr.Value == 0;
        });
        if(miDefault != null) miDefault.Invoke(oHandler, null);
      }
      finally {
        wnd.@event = null;
      }
      if(false.Equals(evt.returnValue)) return null;

      IDocHostUIHandler uiHandler = _ocsClientSite as IDocHostUIHandler;
      Point ptScreen = PointToScreen(APoint);
      tagPOINT pt = new tagPOINT();
      pt.x = ptScreen.X;
      pt.y = ptScreen.Y;
      if(uiHandler != null && uiHandler.ShowContextMenu(0, ref pt, null, null) != 1) return null;
      ContextMenuStrip cmsMenu = new ContextMenuStrip();
      cmsMenu.Items.Add("Aktualisieren", null, delegate { Reload(); });
      cmsMenu.Show(this, APoint);
      return cmsMenu;
    }

    /// <summary>
    /// Taste: die Client-Site bekommt sie mit WM_KEYDOWN (256) und dem Tastencode; bei S_FALSE
    /// tut der Browser das Seine: F5 lädt neu, Strg+N fragt nach einem neuen Fenster. Liefert
    /// true, wenn die Taste den Browser erreicht hat.
    /// </summary>
    public bool PressKey(Keys AKeyCode) {
      IDocHostUIHandler uiHandler = _ocsClientSite as IDocHostUIHandler;
      tagMSG msg = new tagMSG();
      msg.hwnd = Handle;
      msg.message = 256;
      msg.wParam = (UIntPtr)(uint)AKeyCode;
      Guid guidCmdGroup = Guid.Empty;
      if(uiHandler != null && uiHandler.TranslateAccelerator(ref msg, ref guidCmdGroup, 0) != 1) return false;
      if(AKeyCode == Keys.F5) Reload();
      if(AKeyCode == Keys.N && (ModifierKeys & Keys.Control) == Keys.Control) OpenNewWindow(_sLocationURL, null, null);
      return true;
    }

    private void Reload() {
      if(_sLocationURL != null) Navigate(_sLocationURL, null, null, "");
    }

    protected override void OnMouseClick(MouseEventArgs e) {
      base.OnMouseClick(e);
      if(e.Button == MouseButtons.Right) {
        RightClick(e.Location);
      } else if(_docDocument != null) {
        HTMLElementClass body = (HTMLElementClass)_docDocument.body;
        ClickElement(_docDocument.ElementAtLine(body._hnNode.Line + (e.Y + body.scrollTop) / HTMLElementClass.LineHeight));
      }
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      base.OnKeyDown(e);
      e.Handled = !PressKey(e.KeyCode);
    }

    /// <summary>
    /// Mit Postdaten geht eine http-Anfrage als POST mit den übergebenen Headern.
    /// </summary>
    private static byte[] LoadContent(string AUrl, byte[] APostData, string AHeaders) {
      if(AUrl.StartsWith("about:", StringComparison.OrdinalIgnoreCase)) return new byte[0];
      Uri uri = new Uri(AUrl);
      if(uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
      using(WebClient webClient = new WebClient()) {
        if(APostData == null || APostData.Length == 0) return webClient.DownloadData(uri);
        foreach(string strHeader in (AHeaders ?? "").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)) {
          webClient.Headers.Add(strHeader);
        }
        return webClient.UploadData(uri, "POST", APostData);
      }
    }
  }
}
