/*
 * Checks form submission triggered by clicks in the embedded browser. ReadFormFields, called in
 * OnBeforeNavigate, must return exactly the fields a post sends. A form with target _blank must
 * either be blocked or handled by the OnNewWindow handler, which can cancel or redirect into a
 * second browser.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Xunit;

namespace nsBELLATIA.nsWebBrowser.nsTests
{
  public class TFormularTest
  {
    /// <summary>
    /// {0} is filled with the form target through string.Format, so the markup must not contain
    /// other braces. Form f1 covers every field type, and form f2 has only a hidden field and a
    /// submit.
    /// </summary>
    private const string cFormular = "<html><head><meta charset=\"utf-8\"><title>Formular</title></head><body>\n"
      + "<form id=\"f1\" action=\"danke.html\" method=\"post\" target=\"{0}\">\n"
      + "<input type=\"hidden\" name=\"FormId\" value=\"f1\"><input type=\"text\" name=\"vorname\" value=\"Anna\">\n"
      + "<input type=\"password\" name=\"kennwort\" value=\"geheim\">\n"
      + "<input type=\"checkbox\" name=\"agb\" value=\"ja\" checked><input type=\"checkbox\" name=\"news\" value=\"nein\">\n"
      + "<input type=\"file\" name=\"anhang\" value=\"/tmp/datei.txt\">\n"
      + "<select name=\"land\"><option value=\"de\">Deutschland</option><option value=\"at\" selected>Österreich</option></select>\n"
      + "<textarea name=\"text\">Hallo Welt</textarea>\n"
      + "<input type=\"submit\" id=\"senden\" name=\"senden\" value=\"Senden\"><input type=\"submit\" name=\"abbrechen\" value=\"Abbrechen\">\n"
      + "</form>\n"
      + "<form id=\"f2\" action=\"danke.html\"><input type=\"hidden\" name=\"FormId\" value=\"gibtsnicht\"><input type=\"submit\" id=\"los\" value=\"Los\"></form>\n"
      + "</body></html>";

    private static void Klick( TBrowserFenster AFenster, string AId )
    {
      // The element is found through IHTMLDocument3 and clicked on the inner AxWebBrowser, as a
      // user would click it.
      AFenster.IE.ClickElement( ( (IHTMLDocument3)AFenster.Browser.HTMLDocument ).getElementById( AId ) );
    }

    [Fact]
    public void FormularPost_ReadFormFieldsLiefertDieGesendetenFelder()
    {
      string LFormular = TBrowserFenster.Seite( "formular.html", string.Format( cFormular, "" ) );
      TBrowserFenster.Seite( "danke.html", "<title>Danke</title>" );
      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      {
        List<TFormFieldInfo[]> LFelder = new List<TFormFieldInfo[]>();
        // One entry is recorded for each navigation, in the order the navigations happen.
        LFenster.Browser.OnBeforeNavigate += ( sender, e ) => LFelder.Add( e.ReadFormFields() );
        LFenster.Browser.NavigateToFile( LFormular );
        Klick( LFenster, "senden" );
        Assert.Equal( "Danke", LFenster.Browser.HTMLDocument.title );
        LFenster.Browser.NavigateToFile( LFormular );
        Klick( LFenster, "los" );

        // Five navigations are recorded: one before the form page, as also seen in
        // TNavigationTest, then the form page, the post of f1, the form page again and the submit
        // of f2.
        Assert.Null( LFelder[ 0 ] );
        Assert.Null( LFelder[ 1 ] );
        List<string> LGesendet = new List<string>();
        foreach ( TFormFieldInfo LFeld in LFelder[ 2 ] )
          LGesendet.Add( LFeld.Name + "=" + LFeld.Value + ( LFeld.IsFile ? " (Datei)" : "" ) );
        // The unchecked news box and the unclicked abbrechen button are missing. The select
        // reports the option text Österreich rather than its value at, and only the file field is
        // flagged.
        Assert.Equal( new string[] { "FormId=f1", "vorname=Anna", "kennwort=geheim", "agb=ja", "anhang=/tmp/datei.txt (Datei)",
          "land=Österreich", "text=Hallo Welt", "senden=Senden" }, LGesendet );
        Assert.Null( LFelder[ 3 ] );
        // The submit of f2 yields an empty array rather than null.
        Assert.Empty( LFelder[ 4 ] );
      }
    }

    [Fact]
    public void NeuesFenster_BlockiertOderHandlerEntscheidet()
    {
      string LFormular = TBrowserFenster.Seite( "formular_blank.html", string.Format( cFormular, "_blank" ) );
      TBrowserFenster.Seite( "danke.html", "<title>Danke</title>" );
      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      using ( TBrowserFenster LZweites = new TBrowserFenster() )
      {
        int LGefragt = 0;
        bool LAbbrechen = true;
        // The handler either cancels the new window or hands over the second browser's application
        // object, so the page opens there.
        LFenster.Browser.OnNewWindow += delegate( object sender, TDWebBrowserExt_OnNewWindowEventArg e )
        {
          LGefragt++;
          if ( LAbbrechen )
            e.Cancel = true;
          else
            e.PPDisp = LZweites.Browser.WebBrowserApplication;
        };
        LFenster.Browser.NavigateToFile( LFormular );

        Klick( LFenster, "senden" );
        // With the default blocking, the handler is not even asked.
        Assert.Equal( 0, LGefragt );

        LFenster.Browser.BlockNewWindow = false;
        Klick( LFenster, "senden" );
        Assert.Equal( 1, LGefragt );
        // The canceled window loads nothing, so the second browser still has no document.
        Assert.Null( LZweites.Browser.HTMLDocument );

        LAbbrechen = false;
        Klick( LFenster, "senden" );
        Assert.Equal( 2, LGefragt );
        Assert.Equal( "Danke", LZweites.Browser.HTMLDocument.title );
        // The post went to the second browser, so the first one still shows the form.
        Assert.Equal( "Formular", LFenster.Browser.HTMLDocument.title );
      }
    }
  }
}
