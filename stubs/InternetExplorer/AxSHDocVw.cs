// Platzhalter für AxSHDocVw.AxWebBrowser, das ActiveX-Browser-Control des Internet Explorers, und
// seine Ereignisse. Der Internet Explorer ist hier nicht vorhanden, und Monos AxHost kann kein
// Fenster anlegen: AxWebBrowser ist daher ein schlichtes Control. Navigate2 tut den Teil des
// Browsers synchron: about:blank als leere Seite, file:// von der Platte, http:// über WebClient,
// das HTML liest HTMLDocumentClass.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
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
      DWebBrowserEvents2_BeforeNavigate2Event eBefore = new DWebBrowserEvents2_BeforeNavigate2Event(URL, TargetFrameName, PostData, Headers, false);
      if(BeforeNavigate2 != null) BeforeNavigate2(this, eBefore);
      if(eBefore.cancel) return;

      _bBusy = true;
      _rsReadyState = SHDocVw.tagREADYSTATE.READYSTATE_LOADING;
      try {
        _docDocument = new HTMLDocumentClass(LoadContent((string)URL, PostData as byte[], Headers as string));
      }
      finally {
        _bBusy = false;
        _rsReadyState = SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE;
      }
      if(NavigateComplete2 != null) NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event());
      if(DocumentComplete != null) DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent());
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
