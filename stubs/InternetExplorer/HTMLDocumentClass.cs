// Platzhalter für das HTML-Dokument des Internet Explorers (mshtml.HTMLDocumentClass): HtmlAgilityPack
// liest das HTML, diese Klasse reicht es über die Schnittstellen weiter, die das Projekt aufruft.
// Der Internet Explorer ist hier nicht vorhanden; Skripte laufen nicht.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using HtmlAgilityPack;
using nsBELLATIA.nsWebBrowser;

namespace mshtml
{
  public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument3, IPersistStreamInit
  {
    private HtmlDocument _hdDocument;
    private Encoding _encCharset;
    private Dictionary<HtmlNode, HTMLElementClass> _dicElements;
    private readonly HTMLWindow2Class _wndParent = new HTMLWindow2Class();
    private HTMLElementClass _elActive;

    internal HTMLDocumentClass(byte[] AContent) {
      LoadContent(AContent);
    }

    /// <summary>
    /// Zeichensatz aus der Byte-Order-Mark, sonst aus dem meta-Tag, sonst ISO-8859-1.
    /// </summary>
    private void LoadContent(byte[] AContent) {
      string strHtml;
      Encoding encLatin1 = Encoding.GetEncoding("ISO-8859-1");
      using(StreamReader sr = new StreamReader(new MemoryStream(AContent), encLatin1, true)) {
        strHtml = sr.ReadToEnd();
        _encCharset = sr.CurrentEncoding;
      }
      _hdDocument = new HtmlDocument();
      _hdDocument.LoadHtml(strHtml);
      if(_encCharset == encLatin1 && _hdDocument.DeclaredEncoding != null && _hdDocument.DeclaredEncoding.WebName != encLatin1.WebName) {
        _encCharset = _hdDocument.DeclaredEncoding;
        _hdDocument.LoadHtml(_encCharset.GetString(AContent));
      }
      _dicElements = new Dictionary<HtmlNode, HTMLElementClass>();
      _elActive = null;
    }

    internal Encoding Charset {
      get { return _encCharset; }
    }

    /// <summary>
    /// Das innerste Element, das in der angegebenen Zeile des Quelltexts beginnt.
    /// </summary>
    internal HTMLElementClass ElementAtLine(int ALine) {
      return GetElement(_hdDocument.DocumentNode.Descendants().LastOrDefault(n => n.NodeType == HtmlNodeType.Element && n.Line == ALine));
    }

    internal void SetActiveElement(HTMLElementClass AElement) {
      _elActive = AElement;
    }

    /// <summary>
    /// Liefert für jeden Knoten immer dasselbe Element, damit Vergleiche wie im Internet Explorer
    /// über die Referenz gehen.
    /// </summary>
    internal HTMLElementClass GetElement(HtmlNode ANode) {
      if(ANode == null) return null;
      HTMLElementClass el;
      if(_dicElements.TryGetValue(ANode, out el)) return el;
      switch(ANode.Name) {
        case "input": el = new HTMLInputElementClass(this, ANode); break;
        case "select": el = new HTMLSelectElementClass(this, ANode); break;
        case "option": el = new HTMLOptionElementClass(this, ANode); break;
        case "textarea": el = new HTMLTextAreaElementClass(this, ANode); break;
        case "link": el = new HTMLLinkElementClass(this, ANode); break;
        case "form": el = new HTMLFormElementClass(this, ANode); break;
        default: el = new HTMLElementClass(this, ANode); break;
      }
      _dicElements.Add(ANode, el);
      return el;
    }

    private HTMLElementCollection Collect(IEnumerable<HtmlNode> ANodes) {
      List<HTMLElementClass> lstElements = new List<HTMLElementClass>();
      foreach(HtmlNode n in ANodes) lstElements.Add(GetElement(n));
      return new HTMLElementCollection(lstElements);
    }

    #region IHTMLDocument2, IHTMLDocument3
    public string title {
      get {
        HtmlNode n = _hdDocument.DocumentNode.SelectSingleNode("//title");
        return n == null ? "" : HtmlEntity.DeEntitize(n.InnerText).Trim();
      }
    }
    public string charset { get { return _encCharset.WebName; } }
    public IHTMLElement activeElement { get { return _elActive ?? body; } }
    /// <summary>
    /// Ohne body-Tag steht das ganze Dokument für den body.
    /// </summary>
    public IHTMLElement body {
      // Internet Explorer creates a body element itself when the markup has none, so this stub can
      // return a different kind of node than the real document would.
      get { return GetElement(_hdDocument.DocumentNode.SelectSingleNode("//body") ?? _hdDocument.DocumentNode); }
    }
    public object parentWindow { get { return _wndParent; } }
    /// <summary>
    /// Always empty, even when the markup contains frame or iframe tags that Internet Explorer
    /// would list.
    /// </summary>
    public FramesCollection frames { get { return new FramesCollectionClass(); } }
    public IHTMLElementCollection anchors {
      get { return Collect(_hdDocument.DocumentNode.Descendants("a").Where(n => n.Attributes["name"] != null)); }
    }
    public IHTMLElement getElementById(string v) {
      foreach(HtmlNode n in _hdDocument.DocumentNode.Descendants()) {
        if(n.Id == v) return GetElement(n);
      }
      return null;
    }
    public IHTMLElementCollection getElementsByTagName(string v) {
      // Unlike Internet Explorer, "*" matches no node here, because HtmlAgilityPack compares it as
      // a literal tag name.
      return Collect(_hdDocument.DocumentNode.Descendants(v.ToLower()));
    }
    /// <summary>
    /// The handler is only stored and no right-click ever calls it, whereas Internet Explorer
    /// invokes an assigned oncontextmenu handler.
    /// </summary>
    public object oncontextmenu { get; set; }
    #endregion

    #region IPersistStreamInit
    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);
    [DllImport("libc")]
    private static extern int munmap(IntPtr addr, UIntPtr length);

    private const int cBufferSize = 65536;

    /// <summary>
    /// IStream.Read und Write nehmen eine 32-Bit-Adresse: der Puffer wird daher unterhalb von
    /// 2 GiB angelegt (PROT_READ|PROT_WRITE, MAP_PRIVATE|MAP_ANONYMOUS).
    /// </summary>
    private static IntPtr MapBuffer() {
      IntPtr ptr = mmap(new IntPtr(0x10000000), (UIntPtr)cBufferSize, 3, 0x22, -1, IntPtr.Zero);
      if(ptr == new IntPtr(-1) || ptr.ToInt64() > int.MaxValue - cBufferSize) {
        if(ptr != new IntPtr(-1)) munmap(ptr, (UIntPtr)cBufferSize);
        throw new OutOfMemoryException("Kein Puffer unterhalb von 2 GiB");
      }
      return ptr;
    }

    void IPersistStreamInit.GetClassID(out Guid pClassID) {
      pClassID = new Guid("25336920-03F9-11CF-8FD0-00AA00686F13");
    }
    int IPersistStreamInit.IsDirty() {
      return 1;
    }
    void IPersistStreamInit.Load(IStream pstm) {
      IntPtr ptrBuffer = MapBuffer();
      try {
        MemoryStream ms = new MemoryStream();
        byte[] abChunk = new byte[cBufferSize];
        int intRead;
        while((intRead = pstm.Read(ptrBuffer.ToInt32(), cBufferSize)) > 0) {
          Marshal.Copy(ptrBuffer, abChunk, 0, intRead);
          ms.Write(abChunk, 0, intRead);
        }
        LoadContent(ms.ToArray());
      }
      finally {
        munmap(ptrBuffer, (UIntPtr)cBufferSize);
      }
    }
    /// <summary>
    /// fClearDirty is ignored, and the content written is the reserialised HtmlAgilityPack tree in
    /// the detected charset rather than the document source as loaded.
    /// </summary>
    void IPersistStreamInit.Save(IStream pstm, bool fClearDirty) {
      byte[] abContent = GetContent();
      IntPtr ptrBuffer = MapBuffer();
      try {
        for(int intPos = 0; intPos < abContent.Length; intPos += cBufferSize) {
          int intLen = Math.Min(cBufferSize, abContent.Length - intPos);
          Marshal.Copy(abContent, intPos, ptrBuffer, intLen);
          pstm.Write(ptrBuffer.ToInt32(), intLen);
        }
      }
      finally {
        munmap(ptrBuffer, (UIntPtr)cBufferSize);
      }
    }
    private byte[] GetContent() {
      return _encCharset.GetBytes(_hdDocument.DocumentNode.OuterHtml);
    }
    long IPersistStreamInit.GetSizeMax() {
      return GetContent().Length;
    }
    void IPersistStreamInit.InitNew() {
      LoadContent(new byte[0]);
    }
    #endregion
  }

  public class HTMLWindow2Class : HTMLWindow2
  {
    public IHTMLEventObj @event { get; internal set; }
  }

  public class HTMLEventObjClass : IHTMLEventObj
  {
    public bool cancelBubble { get; set; }
    public object returnValue { get; set; }
  }

  /// <summary>
  /// Das Dokument hat keine Frames.
  /// </summary>
  public class FramesCollectionClass : FramesCollection
  {
    public int length { get { return 0; } }
    public object item(ref object pvarIndex) { return null; }
  }
}
