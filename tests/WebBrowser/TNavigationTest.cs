/*
 * Checks the navigation events for file, http and https pages. OnBeforeNavigate reports the URL
 * and anchor and can cancel a navigation. OnTitleChange reports the decoded title and whether the
 * Shortcut Icon was loaded, and OnNavigateComplete closes each navigation. The icon comes from a
 * file, from THttpServer, or from an https address served through a registered WebRequest prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace nsBELLATIA.nsWebBrowser.nsTests
{
  public class TNavigationTest
  {
    /// <summary>
    /// Beantwortet Anfragen an eine https-Adresse mit einer Datei.
    /// </summary>
    private class TDateiAnfrage : IWebRequestCreate
    {
      private readonly string _sDatei;
      public TDateiAnfrage( string ADatei ) { _sDatei = ADatei; }
      /// <summary>
      /// Every URI under the registered prefix is answered with the same file through a file
      /// request; AUri is ignored.
      /// </summary>
      public WebRequest Create( Uri AUri ) { return WebRequest.Create( new Uri( _sDatei ) ); }
    }

    /// <summary>
    /// The title holds &amp;amp;, so the reported title reads "Seite &amp; Titel"; {0} is the
    /// icon's href.
    /// </summary>
    private const string cSeite = "<html><head><title>Seite &amp; Titel</title><link rel=\"stylesheet\" href=\"a.css\"><link rel=\"Shortcut Icon\" href=\"{0}\"></head><body>Text</body></html>";

    [Fact]
    public void Navigieren_DateiUndHttp_MeldetUrlAnkerTitelIconUndAbschluss()
    {
      string LIcon = Path.Combine( TBrowserFenster.Ordner, "fav.ico" );
      string LDatei = TBrowserFenster.Seite( "seite.html", string.Format( cSeite, LIcon ) );
      File.WriteAllBytes( LIcon, TBrowserFenster.Icon() );
      string LAndere = TBrowserFenster.Seite( "andere.html", "<title>Andere</title>" );

      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      {
        List<string> LMeldungen = new List<string>();
        LFenster.Browser.OnBeforeNavigate += delegate( object sender, TDWebBrowserExt_OnBeforeNavigateEventArg e )
        {
          LMeldungen.Add( "Before " + e.Url + " " + e.AnchorName );
          // Navigation to andere.html is canceled, so the document keeps the first page's title.
          e.Cancel = e.Url != null && e.Url.Path.EndsWith( "andere.html" );
        };
        LFenster.Browser.OnTitleChange += ( sender, ATitel, AIcon ) => LMeldungen.Add( "Title " + ATitel + " " + ( AIcon != null ) );
        LFenster.Browser.OnNavigateComplete += sender => LMeldungen.Add( "Complete" );

        LFenster.Browser.NavigateToFile( LDatei + "#unten" );
        LFenster.Browser.NavigateToFile( LAndere );
        Assert.Equal( "Seite & Titel", LFenster.Browser.HTMLDocument.title );

        // The first entries come from a navigation with no URL or title and no icon. The file with
        // #unten reports the anchor and a loaded icon, and the canceled andere.html produces only
        // its Before entry.
        Assert.Equal( new string[] {
          "Before  ", "Title  False", "Complete",
          "Before file://" + LDatei + "#unten unten", "Title Seite & Titel True", "Complete",
          "Before file://" + LAndere + " " }, LMeldungen );

        Dictionary<string, byte[]> LInhalte = new Dictionary<string, byte[]>();
        LInhalte[ "/fav.ico" ] = TBrowserFenster.Icon();
        using ( THttpServer LServer = new THttpServer( LInhalte ) )
        {
          // The page is added after the server has started, with the icon href pointing back to
          // the same server.
          LInhalte[ "/seite.html" ] = Encoding.ASCII.GetBytes( string.Format( cSeite, LServer.Adresse + "fav.ico" ) );
          LMeldungen.Clear();
          LFenster.Browser.NavigateToURL( LServer.Adresse + "seite.html" );
          // Without an anchor, the Before entry ends in a single space.
          Assert.Equal( new string[] { "Before " + LServer.Adresse + "seite.html ", "Title Seite & Titel True", "Complete" }, LMeldungen );
        }

        // The registration is process-wide; if the prefix is already registered, RegisterPrefix
        // returns false and the earlier creator stays.
        WebRequest.RegisterPrefix( "https://icons.test/", new TDateiAnfrage( LIcon ) );
        LMeldungen.Clear();
        LFenster.Browser.NavigateToFile( TBrowserFenster.Seite( "https.html", string.Format( cSeite, "https://icons.test/fav.ico" ) ) );
        // A loaded icon here shows that it was fetched through the registered https prefix.
        Assert.Equal( "Title Seite & Titel True", LMeldungen[ 1 ] );
      }
    }
  }
}
