/*
 * A WinForms control that wraps the Internet Explorer ActiveX browser and exposes navigation,
 * scrolling, saving and anchor jumps through its own properties and events. InitializeComponent
 * hooks the browser events, and the handlers pass them on as OnNavigateComplete, OnTitleChange,
 * OnBeforeNavigate, OnNewWindow and OnWindowClose. Each navigation method first ensures a document
 * exists by loading about:blank and waiting for it. Strings and streams are pushed into the
 * document through IPersistStreamInit, wrapped in TCOMStreamFromDataStream. A TWebBrowserExtDisp
 * instance becomes the browser's client site once its window handle exists, and on each
 * DocumentComplete it is set as the document's oncontextmenu handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Net;
using mshtml;

namespace nsBELLATIA.nsWebBrowser
{
  public class TWebBrowserExt : UserControl
  {
    private AxSHDocVw.AxWebBrowser _axWebBrowser = null;
    /// <summary>
    /// Defaults to true, so popups are cancelled unless a caller clears this before they occur.
    /// </summary>
    private bool _bBlockNewWindow = true;
    /// <summary>
    /// Not read in this class; TWebBrowserExtDisp.DispatchDefault checks it when a context menu is
    /// requested.
    /// </summary>
    private bool _bBlockContextMenu = true;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// These delegates back the custom add/remove events at the end of the class; null means no
    /// subscriber, and every invocation site checks for that.
    /// </summary>
    private TDWebBrowserExt_OnNavigateComplete _oOnNavigateComplete = null;
    private TDWebBrowserExt_OnTitleChange _oOnTitleChange = null;
    private TOnWindowClose _oOnWindowClose = null;
    private TDWebBrowserExt_OnNewWindowHandler _oOnNewWindow = null;
    private TDWebBrowserExt_OnBeforeNavigateHandler _oOnBeforeNavigate = null;
    /// <summary>
    /// Created in the constructor, after InitializeComponent, because the HandleCreated handler
    /// needs it before it can register it with the browser.
    /// </summary>
    private TWebBrowserExtDisp _wbdDisp = null;


    #region " Designer-Unterstützungscode "
    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
	  /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
	  /// </summary>
    private void InitializeComponent() {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TWebBrowserExt));
      this._axWebBrowser = new AxSHDocVw.AxWebBrowser();

      ((System.ComponentModel.ISupportInitialize)(this._axWebBrowser)).BeginInit();
      this.SuspendLayout();
      this._axWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
      this._axWebBrowser.Enabled = true;
      this._axWebBrowser.Location = new System.Drawing.Point(0, 0);
      this._axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("_axWebBrowser.OcxState")));
      this._axWebBrowser.Size = new System.Drawing.Size(472, 320);
      this._axWebBrowser.TabIndex = 0;
      this._axWebBrowser.HandleDestroyed += new System.EventHandler(_axWebBrowser_HandleDestroyed);
      this._axWebBrowser.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(_axWebBrowser_NavigateComplete2);
      this._axWebBrowser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(_axWebBrowser_DocumentComplete);
      this._axWebBrowser.NewWindow2 += new AxSHDocVw.DWebBrowserEvents2_NewWindow2EventHandler(_axWebBrowser_NewWindow2);
      this._axWebBrowser.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(_axWebBrowser_BeforeNavigate2);
      this.Controls.Add(this._axWebBrowser);
      this.Name = "TWebBrowserExt";
      this.Size = new System.Drawing.Size(472, 320);
      ((System.ComponentModel.ISupportInitialize)(this._axWebBrowser)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Downloads the whole icon into memory and builds the Icon from it; the stream is closed once
    /// the Icon has been constructed. Network or format errors are thrown to
    /// GetFavIconFromDocument, which turns them into null.
    /// </summary>
    private Icon DownloadFavIcon(string AUrl) {
      WebClient webClient = new WebClient();
      MemoryStream strmFavIcon = new MemoryStream(webClient.DownloadData(AUrl));
      try {
        return new Icon(strmFavIcon);
      }
      finally {
        strmFavIcon.Close();
      }
    }

    /// <summary>
    /// Returns the href of the first link element whose trimmed rel equals "SHORTCUT ICON" ignoring
    /// case and whose href is not blank. For example, rel="shortcut icon" matches, while rel="icon"
    /// does not and leads to null.
    /// </summary>
    private string GetFavIconHrefFromDocument(IHTMLDocument2 ADocument) {
      IHTMLDocument3 docImp3 = ADocument as IHTMLDocument3;
      if(docImp3 == null) return null;

      IHTMLElementCollection colDocLinks = docImp3.getElementsByTagName("link");
      if(colDocLinks == null) return null;

      foreach(IHTMLLinkElement linkTag in colDocLinks) {
        string strRel = linkTag.rel;
        string strHref = linkTag.href;
        if(strRel != null && strRel.ToUpper().Trim() == "SHORTCUT ICON" && strHref != null && strHref.Trim() != "") {
          return strHref;
        }
      }
      return null;
    }

    private Icon GetFavIconFromDocument(IHTMLDocument2 ADocument) {
      try {
        string strHref = GetFavIconHrefFromDocument(ADocument);
        if(strHref == null) return null;
        if(strHref.ToUpper().IndexOf("HTTP://") == 0 || strHref.ToUpper().IndexOf("HTTPS://") == 0) {
          return DownloadFavIcon(strHref);
        } else {
          return new Icon(strHref);
        }
      } catch(Exception) {
        return null;
      }
    }


    #region " Ereignishandler WebBrowser-Ereignisse "
    /// <summary>
    /// When the browser's window handle is destroyed, that is reported as OnWindowClose.
    /// </summary>
    private void _axWebBrowser_HandleDestroyed(object sender, EventArgs e) {
      ExecuteWindowCloseEvent();
    }
    /// <summary>
    /// OnTitleChange fires only when the loaded document is an IHTMLDocument2, whereas
    /// OnNavigateComplete fires after every navigation. The favicon may therefore be fetched
    /// synchronously on this event.
    /// </summary>
    private void _axWebBrowser_NavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e) {
      String strTitle = "";
      Icon icoFavIcon = null;
      IHTMLDocument2 htmlDoc2 = _axWebBrowser.Document as IHTMLDocument2;
      if(htmlDoc2 != null) {
        strTitle = htmlDoc2.title;
        icoFavIcon = GetFavIconFromDocument(htmlDoc2);
        if(_oOnTitleChange != null) _oOnTitleChange(sender, strTitle, icoFavIcon);
      }
      if(_oOnNavigateComplete != null) _oOnNavigateComplete(sender);
    }
    /// <summary>
    /// Runs before the browser leaves the current page, so the charset and document passed on
    /// belong to the page being left. The event argument uses them to decode post data and to find
    /// the form that was submitted.
    /// </summary>
    private void _axWebBrowser_BeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e) {
      string strCharset = "";
      IHTMLDocument2 htmlDoc2 = _axWebBrowser.Document as IHTMLDocument2;
      if(htmlDoc2 != null) {
        strCharset = htmlDoc2.charset;
        GetFavIconFromDocument(htmlDoc2);
      }
      if(_oOnBeforeNavigate != null) _oOnBeforeNavigate(sender, new TDWebBrowserExt_OnBeforeNavigateEventArg(e, strCharset, htmlDoc2));
    }
    /// <summary>
    /// When blocking is on, the popup is cancelled and no subscriber is asked; when it is off and
    /// nobody has subscribed, the browser opens the window its usual way.
    /// </summary>
    private void _axWebBrowser_NewWindow2(object sender, AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e) {
      if(_bBlockNewWindow) {
        e.cancel = true;
      } else if(_oOnNewWindow != null) {
        _oOnNewWindow(sender, new TDWebBrowserExt_OnNewWindowEventArg(e));
      }
    }
    /// <summary>
    /// Sobald der Browser existiert, fragt er _wbdDisp nach Tasten, Kontextmenüs und window.external.
    /// </summary>
    private void _axWebBrowser_HandleCreated(object sender, EventArgs e) {
      _wbdDisp.UpdateClient(_axWebBrowser.GetOcx());
    }
    private void _axWebBrowser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e) {
      // Das Dokument ruft bei oncontextmenu das [DispId(0)]-Member von _wbdDisp auf.
      IHTMLDocument3 htmlDoc3 = _axWebBrowser.Document as IHTMLDocument3;
      // Assigned on each DocumentComplete so that every newly loaded top-level document gets the
      // handler; if the current document is not an IHTMLDocument3, nothing is set.
      if(htmlDoc3 != null) htmlDoc3.oncontextmenu = _wbdDisp;
    }
    #endregion

    /// <summary>
    /// Throws instead of returning null, so the scroll properties fail with NotSupportedException
    /// while no HTML document is loaded.
    /// </summary>
    private IHTMLDocument2 GetDocument() {
      IHTMLDocument2 docRV2 = this._axWebBrowser.Document as IHTMLDocument2;
      if(docRV2 == null) throw new NotSupportedException("Schnittstelle IHTMLDocument2 wird nicht unterstützt");
      return docRV2;
    }
    /// <summary>
    /// Both a missing body and a body lacking IHTMLElement2 end up in the exception here.
    /// </summary>
    private IHTMLElement2 GetDocumentBody() {
      IHTMLDocument2 doc = this.GetDocument();
      IHTMLElement2 body = doc.body as IHTMLElement2;
      if(body == null) throw new NotSupportedException("Schnittstelle IHTMLDocument2 wird nicht unterstützt");
      return body;
    }
    private int GetScrollTop() {
      return this.GetDocumentBody().scrollTop;
    }
    private int GetScrollLeft() {
      return this.GetDocumentBody().scrollLeft;
    }
    private int GetScrollHeight() {
      return this.GetDocumentBody().scrollHeight;
    }
    private int GetScrollWidth() {
      return this.GetDocumentBody().scrollWidth;
    }

    private void SetScrollLeft(int AValue) {
      IHTMLElement2 body = this.GetDocumentBody();
      body.scrollLeft = AValue;
    }
    private void SetScrollTop(int AValue) {
      IHTMLElement2 body = this.GetDocumentBody();
      body.scrollTop = AValue;
    }

    /// <summary>
    /// Empty strings for headers, post data and target frame, with flags 0, make this a plain GET
    /// in the current window.
    /// </summary>
    private void NavigateInternal(string AUrl) {
      Object omURL = AUrl;
      Object omheaders = "";
      Object omPostData = "";
      Object omTargetFrameName = "";
      Object omFlags = 0;
      this._axWebBrowser.Navigate2(ref omURL, ref omFlags, ref omTargetFrameName, ref omPostData, ref omheaders);
    }
    /// <summary>
    /// Errors are swallowed so the navigation that follows is still attempted. WaitForReady pumps
    /// messages, which means browser events can fire during this call.
    /// </summary>
    private void InitHTMLDoc() {
      try {
        this.NavigateInternal("about:blank");
        this.WaitForReady();
      } catch(Exception) {}
    }

    #region öffentliche Methoden
    /// <summary>
    /// Called both from HandleDestroyed and by script through TWebBrowserExtDisp.windowclosevent;
    /// the control itself is passed as the sender.
    /// </summary>
    internal void ExecuteWindowCloseEvent() {
      if(_oOnWindowClose != null) _oOnWindowClose(this);
    }
    #endregion

    #region " Vom Komponenten-Designer generierter Code "
    /// <summary>
    /// Die verwendeten Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose( bool disposing ) {
      if(disposing) {
        if (components != null) components.Dispose();
        // The browser is set to null after disposal so a second Dispose call skips it.
        if(this._axWebBrowser != null) {
          this._axWebBrowser.Dispose();
          this._axWebBrowser = null;
        }
      }
      base.Dispose( disposing );
    }
    #endregion


    /// <summary>
    /// InitializeComponent must run first because it creates _axWebBrowser, which the following
    /// lines use.
    /// </summary>
    public TWebBrowserExt() {
      InitializeComponent();
      _wbdDisp = new TWebBrowserExtDisp(this);
      this._axWebBrowser.HandleCreated += new System.EventHandler(_axWebBrowser_HandleCreated);
    }

    // Eigenschaften
    [Browsable(false)]      
    public int ScrollWidth {
      get { return this.GetScrollWidth(); }
    }
    [Browsable(false)]      
    public int ScrollHeight {
      get { return this.GetScrollHeight(); }
    }
    [Browsable(false)]      
    public object WebBrowserApplication {
      get { return this._axWebBrowser.Application; }
    }
    [Browsable(false)]      
    public int ScrollTop {
      get { return this.GetScrollTop(); }
      set { this.SetScrollTop(value); }
    }
    [Browsable(false)]      
    public int ScrollLeft {
      get { return this.GetScrollLeft(); }
      set { this.SetScrollLeft(value); }
    }
    [Description("Blockiert das öffnen von Context-Menüs, wenn aktiviert.")]      
    public bool BlockContextMenu {
      get { return _bBlockContextMenu; }
      set { _bBlockContextMenu = value; }
    }
    [Description("Blockiert das öffnen von neuen Fenstern, wenn aktiviert.")]      
    public bool BlockNewWindow {
      get { return _bBlockNewWindow; }
      set { _bBlockNewWindow = value; }
    }
    public bool RegisterAsTopLevelBrowser {
      get {return this._axWebBrowser.RegisterAsBrowser;}
      set {this._axWebBrowser.RegisterAsBrowser = value;}
    }
    [Browsable(false)]      
    public IHTMLDocument2 HTMLDocument {
      // Returns null when nothing is loaded yet or when the document is not HTML, for example a
      // file view.
      get {return this._axWebBrowser.Document as IHTMLDocument2;}
    }

    // Methoden
    public void NavigateToFile(string AFileName) {
      // Before the first navigation Document is null, so about:blank is loaded and waited for
      // first.
      if(this._axWebBrowser.Document == null) this.InitHTMLDoc();
      this.NavigateInternal("file://" + AFileName);
    }
    public void NavigateToURL(string AUrl) {
      if(this._axWebBrowser.Document == null) this.InitHTMLDoc();
      this.NavigateInternal(AUrl);
    }

    public void NavigateToStream(MemoryStream AStream){
      if (AStream == null)
        throw new ArgumentNullException("AStream", "AStream darf nicht null sein");
			
      if(this._axWebBrowser.Document == null) this.InitHTMLDoc();
      // This direct cast throws if the document does not implement IPersistStreamInit; the null
      // check that follows only handles a document that is still missing after InitHTMLDoc.
      IPersistStreamInit doc = (IPersistStreamInit)this._axWebBrowser.Document;
      if (doc == null)
        throw new Exception("WebBrowser.Document muss IPersistStreamInit sein");
      // InitNew resets the document before Load replaces its content with the stream.
      doc.InitNew();
      doc.Load(new TCOMStreamFromDataStream(AStream));
    }

    public void NavigateToString(string AString) {
      if (AString == null)
        throw new ArgumentNullException("AString", "AString darf nicht null sein");
      MemoryStream strm = new MemoryStream();
      try {
        // If the text declares encoding="UTF-8", a UTF-8 byte-order mark is written ahead of it
        // and the characters follow as UTF-8; otherwise as ISO-8859-1, one byte each.
        System.Text.Encoding encString = System.Text.Encoding.GetEncoding("ISO-8859-1");
        // ToUpper makes the test case-insensitive, so encoding="utf-8" also matches. Spacing
        // matters, though: encoding = "UTF-8" with spaces does not match and gets ISO-8859-1.
        if(AString.ToUpper().IndexOf("ENCODING=\"UTF-8\"") > -1) {
          byte[] abPreamble = System.Text.Encoding.UTF8.GetPreamble();
          strm.Write(abPreamble, 0, abPreamble.Length);
          // The BOM was written by hand above, so the writer's encoding omits a preamble to keep
          // it from being written twice.
          encString = new System.Text.UTF8Encoding(false);
        }
        StreamWriter strw = new StreamWriter(strm, encString);
        strw.Write(AString);
        // Flush pushes the buffered characters into strm before loading. The writer is not closed,
        // because closing it would close strm as well.
        strw.Flush();
        this.NavigateToStream(strm);
      }
      finally {
        strm.Close();
      }
    }

    public void SaveStreamToFile(String AFileName) {
      IPersistStreamInit docPersist = this._axWebBrowser.Document as IPersistStreamInit;
      if (docPersist == null)
        throw new Exception("WebBrowser.Document muss IPersistStreamInit sein");
      // FileMode.Create overwrites an existing file. The FileStream is owned here and closed even
      // when Save throws.
      FileStream fstrm = new FileStream(AFileName, FileMode.Create);
      try {
        // true asks the document to clear its dirty flag after the save.
        docPersist.Save(new TCOMStreamFromDataStream(fstrm), true);
      }
      finally {
        fstrm.Close();
      }
    }

    /// <summary>
    /// Looks up the anchor in the document's anchors collection by name. It returns false when none
    /// is found, and otherwise scrolls the anchor to the top of the view.
    /// </summary>
    public bool GotoAnchor(string AAnchorName) {
      if(AAnchorName == null) throw new ArgumentNullException("AAnchorName", "AAnchorName darf nicht null sein");
      IHTMLDocument2 doc = this.GetDocument();
      IHTMLElement objAnchor = doc.anchors.item(AAnchorName, 0) as IHTMLElement;
      if(objAnchor == null) return false;
      objAnchor.scrollIntoView(true);
      return true;
    }

    public void WaitForReady() {
      // Polls every 100 ms while pumping messages and has no timeout, so it blocks for as long as
      // the browser stays busy. Events and user input can be handled reentrantly during the wait.
      while(this._axWebBrowser.Document == null || this._axWebBrowser.Busy || this._axWebBrowser.ReadyState != SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE ) {
          Application.DoEvents();
          System.Threading.Thread.Sleep(100);
      }
	  }

    // Ereignisse
    public event TDWebBrowserExt_OnNavigateComplete OnNavigateComplete {add{_oOnNavigateComplete+=value;}remove{_oOnNavigateComplete-=value;}}
    /// <summary>
    /// Each accessor only combines or removes the delegate; handlers run synchronously on the
    /// browser event that raises them.
    /// </summary>
    public event TDWebBrowserExt_OnTitleChange OnTitleChange {add{_oOnTitleChange+=value;}remove{_oOnTitleChange-=value;}}
    public event TOnWindowClose OnWindowClose {add{_oOnWindowClose+=value;}remove{_oOnWindowClose-=value;}}
    public event TDWebBrowserExt_OnNewWindowHandler OnNewWindow {add{_oOnNewWindow+=value;}remove{_oOnNewWindow-=value;}}
    public event TDWebBrowserExt_OnBeforeNavigateHandler OnBeforeNavigate {add{_oOnBeforeNavigate+=value;}remove{_oOnBeforeNavigate-=value;}}

  }
}
