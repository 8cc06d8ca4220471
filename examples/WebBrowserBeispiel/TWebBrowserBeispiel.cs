/*
 * Shows a TWebBrowserExt filling a form and prints the Url and AnchorName, title changes and
 * completed navigations it reports to the console, copying each new title into the form caption.
 * Navigation starts from the Shown handler, so it runs only once the form has been shown by the
 * message loop.
 */
using System;
using System.IO;
using System.Windows.Forms;
using nsBELLATIA.nsWebBrowser;

namespace nsBELLATIA.nsWebBrowser.nsBeispiel
{
  /// <summary>
  /// Zeigt TWebBrowserExt in einem Formular, navigiert zur Datei oder Adresse aus der
  /// Kommandozeile und schreibt, was die Ereignisse des Controls melden.
  /// </summary>
  public class TWebBrowserBeispiel
  {
    [STAThread]
    public static void Main(string[] args) {
      // Exactly one argument is accepted; with none or several only the usage line is printed and
      // no form is created.
      if(args.Length != 1) {
        Console.WriteLine("Aufruf: WebBrowserBeispiel.exe <Datei oder Adresse>");
        return;
      }
      Form frmMain = new Form();
      TWebBrowserExt wbeBrowser = new TWebBrowserExt();
      wbeBrowser.Dock = DockStyle.Fill;
      frmMain.Controls.Add(wbeBrowser);

      wbeBrowser.OnBeforeNavigate += delegate(object sender, TDWebBrowserExt_OnBeforeNavigateEventArg e) {
        Console.WriteLine("OnBeforeNavigate: Url=" + e.Url + " AnchorName=" + e.AnchorName);
      };
      wbeBrowser.OnTitleChange += delegate(object sender, string ATitleText, System.Drawing.Icon ATitleIcon) {
        Console.WriteLine("OnTitleChange: " + ATitleText + (ATitleIcon != null ? " (mit Icon)" : " (ohne Icon)"));
        frmMain.Text = ATitleText;
      };
      wbeBrowser.OnNavigateComplete += delegate(object sender) {
        Console.WriteLine("OnNavigateComplete");
      };
      frmMain.Shown += delegate {
        // An existing file wins over a URL, and a relative name such as page.htm is made absolute
        // against the working directory before NavigateToFile gets it.
        if(File.Exists(args[0])) wbeBrowser.NavigateToFile(Path.GetFullPath(args[0]));
        else wbeBrowser.NavigateToURL(args[0]);
      };
      Application.Run(frmMain);
    }
  }
}
