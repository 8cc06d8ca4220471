/*
 * Checks user interaction with TWebBrowserExt inside a shown form. The tests cover OnWindowClose
 * on destruction, the context menu being shown only when not blocked, and the interception of F5,
 * Ctrl+N and Ctrl+P. Keys are sent both through the embedded AxWebBrowser and as a native message
 * to TWebBrowserExtDisp.TranslateAccelerator.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace nsBELLATIA.nsWebBrowser.nsTests
{
  public class TBenutzerTest
  {
    [Fact]
    public void OnWindowClose_WennDasFensterDesBrowsersZerstoertWird()
    {
      TBrowserFenster LFenster = new TBrowserFenster();
      int LGemeldet = 0;
      // The counter proves the event fires exactly once, on destruction and not on creation.
      LFenster.Browser.OnWindowClose += sender => LGemeldet++;
      Assert.Equal( 0, LGemeldet );
      // Dispose is called directly, without using, because the count is checked afterwards.
      LFenster.Dispose();
      Assert.Equal( 1, LGemeldet );
    }

    [Fact]
    public void Kontextmenue_NurWennNichtBlockiert()
    {
      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      {
        LFenster.Browser.NavigateToString( "<html><body>Text</body></html>" );
        // With the default setting the context menu is blocked, so RightClick returns null.
        Assert.Null( LFenster.IE.RightClick( new Point( 10, 10 ) ) );

        LFenster.Browser.BlockContextMenu = false;
        using ( ContextMenuStrip LMenue = LFenster.IE.RightClick( new Point( 10, 10 ) ) )
          Assert.Equal( "Aktualisieren", LMenue.Items[ 0 ].Text );
      }
    }

    [Fact]
    public void Tasten_F5StrgNUndStrgPWerdenAbgefangen()
    {
      using ( TBrowserFenster LFenster = new TBrowserFenster() )
      {
        LFenster.Browser.NavigateToFile( TBrowserFenster.Seite( "tasten.html", "<title>Tasten</title>" ) );
        // New windows are allowed here, so the counter at the end shows that Ctrl+N is stopped by
        // the key handling itself.
        LFenster.Browser.BlockNewWindow = false;
        int LNavigationen = 0;
        int LNeueFenster = 0;
        LFenster.Browser.OnBeforeNavigate += ( sender, e ) => LNavigationen++;
        LFenster.Browser.OnNewWindow += ( sender, e ) => LNeueFenster++;

        // PressKey returns false for a caught key and true for one passed on: F5 is caught, while
        // N and A alone pass.
        Assert.False( LFenster.IE.PressKey( Keys.F5 ) );
        Assert.True( LFenster.IE.PressKey( Keys.N ) );
        Assert.True( LFenster.IE.PressKey( Keys.A ) );
        // With Ctrl held, N and P are caught and A still passes.
        LFenster.MitStrg( delegate
        {
          Assert.False( LFenster.IE.PressKey( Keys.N ) );
          Assert.False( LFenster.IE.PressKey( Keys.P ) );
          Assert.True( LFenster.IE.PressKey( Keys.A ) );
        } );
        Assert.Equal( 0, LNavigationen );
        Assert.Equal( 0, LNeueFenster );

        // F5 in der MSG-Struktur, wie Windows sie übergibt: wParam steht nach hwnd und message.
        byte[] LNativ = new byte[ 64 ];
        // Setting byte IntPtr.Size+1 to 1 makes the message field, which starts right after hwnd,
        // read 256 in little-endian order.
        LNativ[ IntPtr.Size + 1 ] = 1;
        // hwnd takes IntPtr.Size bytes and the 4-byte message is padded to pointer alignment, so
        // wParam starts at 2*IntPtr.Size on both 32-bit and 64-bit.
        LNativ[ 2 * IntPtr.Size ] = 116;
        // Pinning gives the array a fixed address for PtrToStructure, which copies the data, so
        // the handle can be freed right after.
        GCHandle LHandle = GCHandle.Alloc( LNativ, GCHandleType.Pinned );
        tagMSG LMsg = (tagMSG)Marshal.PtrToStructure( LHandle.AddrOfPinnedObject(), typeof( tagMSG ) );
        LHandle.Free();
        Guid LGruppe = Guid.Empty;
        Assert.Equal( 0u, new TWebBrowserExtDisp( LFenster.Browser ).TranslateAccelerator( ref LMsg, ref LGruppe, 0 ) );
      }
    }
  }
}
