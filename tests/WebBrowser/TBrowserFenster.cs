/*
 * Test helpers for the browser tests. TBrowserFenster shows a form with a docked TWebBrowserExt
 * and exposes the inner AxWebBrowser. It writes pages into a shared "seiten" folder and holds the
 * Ctrl key through X11/XTest. THttpServer serves fixed byte contents on a free loopback port from
 * a background thread until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AxSHDocVw;

namespace nsBELLATIA.nsWebBrowser.nsTests
{
  /// <summary>
  /// Ein Formular mit TWebBrowserExt, wie ein Programm es zeigt, dazu ein eigener Ordner für
  /// Seiten und Icons.
  /// </summary>
  public class TBrowserFenster : IDisposable
  {
    public readonly Form Fenster = new Form();
    public readonly TWebBrowserExt Browser = new TWebBrowserExt();
    /// <summary>
    /// The folder is shared by all tests, so a page written under the same name replaces the
    /// earlier one.
    /// </summary>
    public static readonly string Ordner = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "seiten" );

    static TBrowserFenster()
    {
      Directory.CreateDirectory( Ordner );
    }

    public TBrowserFenster()
    {
      Browser.Dock = DockStyle.Fill;
      Fenster.Controls.Add( Browser );
      // Showing the form and pumping messages once creates the window and the browser control
      // before a test uses them.
      Fenster.Show();
      Application.DoEvents();
    }

    /// <summary>
    /// Der Browser im Control, der die Eingaben eines Benutzers annimmt.
    /// </summary>
    public AxWebBrowser IE
    {
      // This relies on the AxWebBrowser being the first child control; any other control makes the
      // cast throw.
      get { return (AxWebBrowser)Browser.Controls[ 0 ]; }
    }

    public static string Seite( string AName, string AHtml )
    {
      string LDatei = Path.Combine( Ordner, AName );
      File.WriteAllText( LDatei, AHtml );
      return LDatei;
    }

    public static byte[] Icon()
    {
      MemoryStream LStream = new MemoryStream();
      // The bytes are a complete .ico file, used both as a favicon file and as HTTP content.
      SystemIcons.Application.Save( LStream );
      return LStream.ToArray();
    }

    public void Dispose()
    {
      Fenster.Dispose();
    }

    /// <summary>
    /// These functions come from libX11.so.6 and libXtst.so.6, so MitStrg needs an X11 display.
    /// </summary>
    [DllImport( "libX11.so.6" )] private static extern IntPtr XOpenDisplay( IntPtr ADisplayName );
    [DllImport( "libX11.so.6" )] private static extern int XCloseDisplay( IntPtr ADisplay );
    [DllImport( "libX11.so.6" )] private static extern byte XKeysymToKeycode( IntPtr ADisplay, IntPtr AKeysym );
    [DllImport( "libX11.so.6" )] private static extern int XSetInputFocus( IntPtr ADisplay, IntPtr AWindow, int ARevertTo, IntPtr ATime );
    [DllImport( "libX11.so.6" )] private static extern int XFlush( IntPtr ADisplay );
    [DllImport( "libXtst.so.6" )] private static extern int XTestFakeKeyEvent( IntPtr ADisplay, uint AKeycode, bool AIsPress, IntPtr ADelay );

    private static void Pumpen()
    {
      // Ten rounds of DoEvents with 20 ms pauses give the X server about 200 ms to deliver the
      // faked key events to the form.
      for ( int i = 0; i < 10; i++ )
      {
        Application.DoEvents();
        Thread.Sleep( 20 );
      }
    }

    /// <summary>
    /// Hält die Strg-Taste über XTest gedrückt, solange AAktion läuft.
    /// </summary>
    public void MitStrg( Action AAktion )
    {
      // IntPtr.Zero makes Xlib open the display named by the DISPLAY environment variable.
      IntPtr LDisplay = XOpenDisplay( IntPtr.Zero );
      uint LStrg = XKeysymToKeycode( LDisplay, (IntPtr)0xFFE3 );
      // The focus goes to the form's window so the faked key events reach it.
      XSetInputFocus( LDisplay, Fenster.Handle, 2, IntPtr.Zero );
      XTestFakeKeyEvent( LDisplay, LStrg, true, IntPtr.Zero );
      // XFlush sends the key press at once, and Pumpen lets it arrive before AAktion runs.
      XFlush( LDisplay );
      Pumpen();
      try
      {
        AAktion();
      }
      finally
      {
        // This runs in finally so the key is released even when an assertion in AAktion fails;
        // otherwise it would stay pressed for later tests.
        XTestFakeKeyEvent( LDisplay, LStrg, false, IntPtr.Zero );
        XFlush( LDisplay );
        Pumpen();
        XCloseDisplay( LDisplay );
      }
    }
  }

  /// <summary>
  /// Ein HTTP-Server auf 127.0.0.1, der feste Inhalte ausliefert.
  /// </summary>
  public class THttpServer : IDisposable
  {
    private readonly HttpListener _hlListener = new HttpListener();
    public readonly string Adresse;

    public THttpServer( Dictionary<string, byte[]> AInhalte )
    {
      // Port 0 lets the system choose a free port, and the listener is stopped again so
      // HttpListener can bind that port.
      TcpListener LFrei = new TcpListener( IPAddress.Loopback, 0 );
      LFrei.Start();
      Adresse = "http://127.0.0.1:" + ( (IPEndPoint)LFrei.LocalEndpoint ).Port + "/";
      LFrei.Stop();
      _hlListener.Prefixes.Add( Adresse );
      _hlListener.Start();
      new Thread( delegate()
      {
        try
        {
          while ( true )
          {
            HttpListenerContext LContext = _hlListener.GetContext();
            byte[] LInhalt;
            // Lookup uses AbsolutePath, for example "/seite.html". The dictionary is held by
            // reference, so entries added after construction are served too.
            if ( !AInhalte.TryGetValue( LContext.Request.Url.AbsolutePath, out LInhalt ) )
            {
              // An unknown path gets status 404 with an empty body.
              LContext.Response.StatusCode = 404;
              LInhalt = new byte[ 0 ];
            }
            LContext.Response.OutputStream.Write( LInhalt, 0, LInhalt.Length );
            LContext.Response.Close();
          }
        }
        catch ( Exception ) { }
      } ) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
      _hlListener.Close();
    }
  }
}
