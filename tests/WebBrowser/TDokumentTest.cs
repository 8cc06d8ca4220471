/*
 * Checks loading documents from a string and from a stream, reading the title, and writing the
 * loaded stream back to a file. It also checks the scroll and anchor members, which throw
 * NotSupportedException while no HTML document is loaded.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace nsBELLATIA.nsWebBrowser.nsTests
{
  public class TDokumentTest
  {
    [Fact]
    public void NavigateToStringUndStream_LadenTextUndSaveStreamToFileSchreibtIhn()
    {
      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      {
        LFenster.Browser.NavigateToString( "<html><head><title>Aus Text</title></head><body>Grüße</body></html>" );
        Assert.Equal( "Aus Text", LFenster.Browser.HTMLDocument.title );
        // The title contains umlauts and € under a UTF-8 XML declaration and must come back
        // unchanged.
        LFenster.Browser.NavigateToString( "<?xml version=\"1.0\" encoding=\"UTF-8\"?><html><head><title>Grüße €</title></head></html>" );
        Assert.Equal( "Grüße €", LFenster.Browser.HTMLDocument.title );

        // The body of 70000 characters makes the document larger than 64 KiB.
        string LHtml = "<html><head><title>Aus Stream</title></head><body>" + new string( 'x', 70000 ) + "</body></html>";
        LFenster.Browser.NavigateToStream( new MemoryStream( Encoding.ASCII.GetBytes( LHtml ) ) );
        Assert.Equal( "Aus Stream", LFenster.Browser.HTMLDocument.title );

        string LDatei = Path.Combine( TBrowserFenster.Ordner, "gespeichert.html" );
        LFenster.Browser.SaveStreamToFile( LDatei );
        // The saved file must match the loaded text exactly.
        Assert.Equal( LHtml, File.ReadAllText( LDatei ) );
      }
    }

    [Fact]
    public void GotoAnchorUndScroll_ScrollenImDokumentOhneHtmlNotSupported()
    {
      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      {
        // The new window has not navigated yet, so there is no HTML document.
        Assert.Throws<NotSupportedException>( () => LFenster.Browser.ScrollTop );
        Assert.Throws<NotSupportedException>( () => LFenster.Browser.ScrollLeft = 1 );
        Assert.Throws<NotSupportedException>( () => LFenster.Browser.GotoAnchor( "unten" ) );

        LFenster.Browser.NavigateToString( "<html><body>\nkurz\n" + new string( 'b', 100 ) + "\n\n<a name=\"unten\">Unten</a>\nEnde\n</body></html>" );
        // The expected values treat each of the seven source lines as 16 px high. The widest line,
        // the 100 b's, is treated as 8 px per character, giving 800 px.
        Assert.Equal( 7 * 16, LFenster.Browser.ScrollHeight );
        Assert.Equal( 100 * 8, LFenster.Browser.ScrollWidth );

        Assert.True( LFenster.Browser.GotoAnchor( "unten" ) );
        // The anchor is on the fifth line, so four lines above it give 4*16 = 64.
        Assert.Equal( 4 * 16, LFenster.Browser.ScrollTop );
        // A missing anchor returns false and leaves the scroll position unchanged.
        Assert.False( LFenster.Browser.GotoAnchor( "fehlt" ) );
        Assert.Equal( 4 * 16, LFenster.Browser.ScrollTop );

        LFenster.Browser.ScrollTop = 20;
        LFenster.Browser.ScrollLeft = 30;
        Assert.Equal( 20, LFenster.Browser.ScrollTop );
        Assert.Equal( 30, LFenster.Browser.ScrollLeft );
      }
    }
  }
}
