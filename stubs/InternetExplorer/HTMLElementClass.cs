// Platzhalter für die Element-Klassen der mshtml-Interop des Internet Explorers: je eine Klasse
// für jede Art, auf die das Projekt castet, auf einem Knoten von HtmlAgilityPack. Der Internet
// Explorer ist hier nicht vorhanden. Die Darstellung ist schlicht: jede Zeile des Quelltexts ist
// LineHeight Pixel hoch, jedes Zeichen CharWidth Pixel breit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using HtmlAgilityPack;

namespace mshtml
{
  public class HTMLElementClass : IHTMLElement, IHTMLElement2
  {
    internal const int LineHeight = 16;
    internal const int CharWidth = 8;

    internal readonly HTMLDocumentClass _docOwner;
    internal readonly HtmlNode _hnNode;
    private int _iScrollTop = 0;
    private int _iScrollLeft = 0;

    internal HTMLElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) {
      _docOwner = ADocument;
      _hnNode = ANode;
    }

    internal string Attribute(string AName) {
      return HtmlEntity.DeEntitize(_hnNode.GetAttributeValue(AName, ""));
    }

    internal string Text {
      get { return HtmlEntity.DeEntitize(_hnNode.InnerText).Trim(); }
    }

    private string[] Lines {
      get { return _hnNode.InnerHtml.Split('\n'); }
    }

    public void scrollIntoView(object varargStart) {
      IHTMLElement2 body = (IHTMLElement2)_docOwner.body;
      // varargStart is ignored. Internet Explorer aligns the element with the bottom edge when it
      // is false, while this stub always puts the element's source line at the top of the body.
      body.scrollTop = (_hnNode.Line - ((HTMLElementClass)body)._hnNode.Line) * LineHeight;
    }

    public int scrollHeight {
      get { return Lines.Length * LineHeight; }
    }

    public int scrollWidth {
      get {
        int intMax = 0;
        foreach(string strLine in Lines) intMax = Math.Max(intMax, strLine.TrimEnd().Length);
        return intMax * CharWidth;
      }
    }

    public int scrollTop {
      get { return _iScrollTop; }
      set { _iScrollTop = Math.Max(0, Math.Min(value, scrollHeight)); }
    }

    public int scrollLeft {
      get { return _iScrollLeft; }
      set { _iScrollLeft = Math.Max(0, Math.Min(value, scrollWidth)); }
    }
  }

  public class HTMLInputElementClass : HTMLElementClass, IHTMLInputElement
  {
    internal HTMLInputElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) : base(ADocument, ANode) {}

    public string type {
      get { string strType = Attribute("type").ToLower(); return strType == "" ? "text" : strType; }
    }
    public string name { get { return Attribute("name"); } }
    public string value { get { return _hnNode.Attributes["value"] == null && type == "checkbox" ? "on" : Attribute("value"); } }
    public bool @checked { get { return _hnNode.Attributes["checked"] != null; } }
    public string defaultValue { get { return value; } }
  }

  public class HTMLSelectElementClass : HTMLElementClass, IHTMLSelectElement
  {
    internal HTMLSelectElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) : base(ADocument, ANode) {}

    private List<HtmlNode> Options {
      get { return new List<HtmlNode>(_hnNode.Descendants("option")); }
    }

    /// <summary>
    /// Ohne ausgewählte Option ist die erste gewählt, ohne Optionen keine (-1).
    /// </summary>
    public int selectedIndex {
      get {
        List<HtmlNode> lstOptions = Options;
        int intIndex = lstOptions.FindIndex(delegate(HtmlNode n) { return n.Attributes["selected"] != null; });
        return intIndex < 0 && lstOptions.Count > 0 ? 0 : intIndex;
      }
    }
    public string name { get { return Attribute("name"); } }

    public object item(object name, object index) {
      List<HtmlNode> lstOptions = Options;
      // Only numeric indexes work here. A non-numeric option name makes Convert.ToInt32 throw
      // FormatException, whereas Internet Explorer looks the option up by its name.
      int intIndex = Convert.ToInt32(name);
      return intIndex >= 0 && intIndex < lstOptions.Count ? _docOwner.GetElement(lstOptions[intIndex]) : null;
    }
  }

  public class HTMLOptionElementClass : HTMLElementClass, IHTMLOptionElement
  {
    internal HTMLOptionElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) : base(ADocument, ANode) {}

    public string text { get { return Text; } }
  }

  public class HTMLTextAreaElementClass : HTMLElementClass, IHTMLTextAreaElement
  {
    internal HTMLTextAreaElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) : base(ADocument, ANode) {}

    public string name { get { return Attribute("name"); } }
    public string value { get { return HtmlEntity.DeEntitize(_hnNode.InnerText); } }
  }

  public class HTMLLinkElementClass : HTMLElementClass, IHTMLLinkElement
  {
    internal HTMLLinkElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) : base(ADocument, ANode) {}

    public string rel { get { return Attribute("rel"); } }
    public string href { get { return Attribute("href"); } }
  }

  public class HTMLFormElementClass : HTMLElementClass, IHTMLFormElement
  {
    internal HTMLFormElementClass(HTMLDocumentClass ADocument, HtmlNode ANode) : base(ADocument, ANode) {}

    /// <summary>
    /// Die Steuerelemente des Formulars in der Reihenfolge des Dokuments.
    /// </summary>
    internal List<HTMLElementClass> Elements {
      get {
        List<HTMLElementClass> lstElements = new List<HTMLElementClass>();
        foreach(HtmlNode n in _hnNode.Descendants()) {
          if(n.Name == "input" || n.Name == "select" || n.Name == "textarea" || n.Name == "button") lstElements.Add(_docOwner.GetElement(n));
        }
        return lstElements;
      }
    }

    public int length { get { return Elements.Count; } }

    internal static bool IsSubmitButton(HTMLElementClass AElement) {
      string strType = AElement.Attribute("type").ToLower();
      if(AElement._hnNode.Name == "button") return strType == "" || strType == "submit";
      return AElement._hnNode.Name == "input" && (strType == "submit" || strType == "image");
    }

    /// <summary>
    /// Die Felder, die ein Browser sendet, als multipart/form-data: benannte Felder, angehakte
    /// Checkboxen und Radiobuttons, die gewählte Option, Dateien mit ihrem Inhalt, und von den
    /// Buttons nur der, der das Formular sendet.
    /// </summary>
    internal byte[] EncodeMultipart(HTMLElementClass ASubmitter, string ABoundary) {
      MemoryStream ms = new MemoryStream();
      foreach(HTMLElementClass el in Elements) {
        string strName = el.Attribute("name");
        HTMLInputElementClass inp = el as HTMLInputElementClass;
        HTMLSelectElementClass sel = el as HTMLSelectElementClass;
        bool bButton = el._hnNode.Name == "button" || inp != null && (inp.type == "submit" || inp.type == "image" || inp.type == "button" || inp.type == "reset");
        if(strName == "" || bButton && el != ASubmitter) continue;
        string strDisposition = "Content-Disposition: form-data; name=\"" + strName + "\"";
        byte[] abValue;
        if(inp != null && (inp.type == "checkbox" || inp.type == "radio") && !inp.@checked) continue;
        if(inp != null && inp.type == "file") {
          strDisposition += "; filename=\"" + Path.GetFileName(inp.value) + "\"\r\nContent-Type: application/octet-stream";
          abValue = File.Exists(inp.value) ? File.ReadAllBytes(inp.value) : new byte[0];
        } else if(sel != null) {
          HTMLOptionElementClass opt = sel.item(sel.selectedIndex, null) as HTMLOptionElementClass;
          if(opt == null) continue;
          abValue = _docOwner.Charset.GetBytes(opt._hnNode.Attributes["value"] != null ? opt.Attribute("value") : opt.text);
        } else {
          abValue = _docOwner.Charset.GetBytes(inp != null ? inp.value : el is HTMLTextAreaElementClass ? ((HTMLTextAreaElementClass)el).value : el.Attribute("value"));
        }
        byte[] abHead = _docOwner.Charset.GetBytes("--" + ABoundary + "\r\n" + strDisposition + "\r\n\r\n");
        ms.Write(abHead, 0, abHead.Length);
        ms.Write(abValue, 0, abValue.Length);
        ms.Write(new byte[] { 13, 10 }, 0, 2);
      }
      byte[] abEnd = _docOwner.Charset.GetBytes("--" + ABoundary + "--\r\n");
      ms.Write(abEnd, 0, abEnd.Length);
      return ms.ToArray();
    }

    public object item(object name, object index) {
      return new HTMLElementCollection(Elements).item(name, index);
    }
  }

  /// <summary>
  /// item nimmt einen Index oder einen Namen (Attribut name oder id); beim Namen wählt index unter
  /// den Treffern.
  /// </summary>
  public class HTMLElementCollection : IHTMLElementCollection
  {
    private readonly List<HTMLElementClass> _lstElements;

    internal HTMLElementCollection(List<HTMLElementClass> AElements) { _lstElements = AElements; }

    public object item(object name, object index) {
      // A number boxed as another type, such as a long or a double, fails this int test. If the
      // collection has elements, it then throws InvalidCastException at the string cast, whereas
      // Internet Explorer takes any number as an index.
      if(name is int) {
        int intIndex = (int)name;
        return intIndex >= 0 && intIndex < _lstElements.Count ? _lstElements[intIndex] : null;
      }
      List<HTMLElementClass> lstMatches = _lstElements.FindAll(delegate(HTMLElementClass e) {
        return e.Attribute("name") == (string)name || e.Attribute("id") == (string)name;
      });
      int intMatch = index == null ? 0 : Convert.ToInt32(index);
      return intMatch < lstMatches.Count ? lstMatches[intMatch] : null;
    }

    public IEnumerator GetEnumerator() {
      return _lstElements.GetEnumerator();
    }
  }
}
