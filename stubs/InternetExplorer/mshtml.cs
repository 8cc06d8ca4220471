// Platzhalter für die Schnittstellen der mshtml-Interop des Internet Explorers, nur mit den
// Membern, die das Projekt aufruft. Der Internet Explorer ist hier nicht vorhanden; die
// Implementierung liegt in HTMLDocumentClass.cs und HTMLElementClass.cs.
using System.Collections;

namespace mshtml
{
  public struct tagPOINT
  {
    public int x;
    public int y;
  }

  public struct tagRECT
  {
    public int left;
    public int top;
    public int right;
    public int bottom;
  }

  /// <summary>
  /// These interfaces carry no ComImport or Guid. Unlike the real mshtml interfaces, casts to them
  /// never reach COM, and any managed class may implement them.
  /// </summary>
  public interface IHTMLDocument2
  {
    string title { get; }
    string charset { get; }
    IHTMLElement activeElement { get; }
    IHTMLElement body { get; }
    object parentWindow { get; }
    FramesCollection frames { get; }
    IHTMLElementCollection anchors { get; }
  }

  public interface IHTMLDocument3
  {
    IHTMLElement getElementById(string v);
    IHTMLElementCollection getElementsByTagName(string v);
    object oncontextmenu { get; set; }
  }

  public interface IHTMLElement
  {
    void scrollIntoView(object varargStart);
  }

  public interface IHTMLElement2
  {
    int scrollTop { get; set; }
    int scrollLeft { get; set; }
    int scrollHeight { get; }
    int scrollWidth { get; }
  }

  public interface IHTMLElementCollection : IEnumerable
  {
    object item(object name, object index);
  }

  public interface IHTMLFormElement
  {
    int length { get; }
    object item(object name, object index);
  }

  public interface IHTMLInputElement
  {
    string type { get; }
    string name { get; }
    string value { get; }
    bool @checked { get; }
    string defaultValue { get; }
  }

  public interface IHTMLSelectElement
  {
    int selectedIndex { get; }
    string name { get; }
    object item(object name, object index);
  }

  public interface IHTMLOptionElement
  {
    string text { get; }
  }

  public interface IHTMLTextAreaElement
  {
    string name { get; }
    string value { get; }
  }

  public interface IHTMLLinkElement
  {
    string rel { get; }
    string href { get; }
  }

  public interface HTMLWindow2
  {
    IHTMLEventObj @event { get; }
  }

  public interface IHTMLEventObj
  {
    bool cancelBubble { get; set; }
    object returnValue { get; set; }
  }

  public interface FramesCollection
  {
    int length { get; }
    object item(ref object pvarIndex);
  }
}
