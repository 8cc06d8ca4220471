/*
 * Test environment for the updater tests. It redirects Mono's registry into a folder beside the
 * test binaries and, before each test, clears the updater's keys, the log and the data folder.
 * Helpers build an old product on disk and in the registry, write machine.config files under the
 * absolute path /Microsoft.NET, and emit a real XMLServer.dotNetCall assembly. Ausfuehren runs an
 * updater action with a fresh log and closes any forms that action opens. xUnit creates the class
 * once for the "Updater" collection and disposes it after the last test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  /// <summary>
  /// Registry in einem eigenen Ordner (MONO_REGISTRY_PATH, vor dem ersten Registry-Zugriff), je
  /// Test ein leerer Datenordner, und eigene machine.config-Dateien unter /Microsoft.NET, die am
  /// Ende wieder entfernt werden.
  /// </summary>
  public class TUpdaterUmgebung : IDisposable
  {
    /// <summary>
    /// This is an absolute path at the file system root, so it is deleted only when it did not
    /// exist before the fixture was created.
    /// </summary>
    public const string cFrameworkBase = "/Microsoft.NET";
    public static readonly string BasePath = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string LogDatei = Path.Combine( BasePath, "HTMLBrowserFrameworkUpdate.log" );
    /// <summary>
    /// The field initializer runs at construction, so this records the state before any test has
    /// written machine.config files.
    /// </summary>
    private readonly bool _bFrameworkBaseVorhanden = Directory.Exists( cFrameworkBase );

    public TUpdaterUmgebung()
    {
      // The fixture is constructed before any test class of the collection, so this runs ahead of
      // the registry calls in Zuruecksetzen. The registry folder persists between runs, which is
      // why the keys are deleted again on every reset.
      Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", Path.Combine( BasePath, "registry" ) );
    }

    public void Dispose()
    {
      if ( !_bFrameworkBaseVorhanden && Directory.Exists( cFrameworkBase ) )
        Directory.Delete( cFrameworkBase, true );
    }

    /// <summary>
    /// Leert die Schlüssel des Updaters, entfernt die machine.config-Ordner und liefert einen
    /// leeren Datenordner.
    /// </summary>
    public string Zuruecksetzen()
    {
      // File.Delete does not throw when the log is missing, as on the first test of a run.
      File.Delete( LogDatei );
      // With false as the second argument, a missing key is ignored instead of raising an
      // exception.
      Registry.LocalMachine.DeleteSubKeyTree( @"Software\DBDUI-Verwaltung", false );
      Registry.LocalMachine.DeleteSubKeyTree( @"Software\BELNORO.Products", false );
      if ( !_bFrameworkBaseVorhanden && Directory.Exists( cFrameworkBase ) )
        Directory.Delete( cFrameworkBase, true );

      // The data folder has a fixed location and is deleted and recreated, so files from the
      // previous test never remain.
      string LDaten = Path.Combine( BasePath, "daten" );
      if ( Directory.Exists( LDaten ) )
        Directory.Delete( LDaten, true );
      Directory.CreateDirectory( LDaten );
      return LDaten;
    }

    public static string MachineConfig( bool AIsX64 )
    {
      // For example, true gives /Microsoft.NET/Framework64/v4.0.30319/CONFIG/machine.config.
      return cFrameworkBase + ( AIsX64 ? "/Framework64" : "/Framework" ) + "/v4.0.30319/CONFIG/machine.config";
    }

    public static void SchreibeMachineConfig( bool AIsX64, string AInhalt )
    {
      Schreibe( MachineConfig( AIsX64 ), AInhalt );
    }

    public static void Schreibe( string ADatei, string AInhalt )
    {
      // Missing parent folders are created first, and File.WriteAllText replaces any existing
      // content.
      Directory.CreateDirectory( Path.GetDirectoryName( ADatei ) );
      File.WriteAllText( ADatei, AInhalt );
    }

    /// <summary>
    /// ANameWert holds name/value pairs in turn, so an odd count fails at ANameWert[i + 1]. For
    /// example, ("P", "GUID", "x") yields &lt;Section Name="P"&gt;&lt;Key
    /// Name="GUID"&gt;x&lt;/Key&gt;&lt;/Section&gt;, with names and values inserted unescaped.
    /// </summary>
    public static string Abschnitt( string AName, params string[] ANameWert )
    {
      string LKeys = "";
      for ( int i = 0; i < ANameWert.Length; i += 2 )
        LKeys += "<Key Name=\"" + ANameWert[ i ] + "\">" + ANameWert[ i + 1 ] + "</Key>";
      return "<Section Name=\"" + AName + "\">" + LKeys + "</Section>";
    }

    /// <summary>
    /// Ein altes Produkt: Schlüssel DBDUI-Verwaltung\AName, Client-Ordner mit DBDUI.config und
    /// Client-Dateien, Installationsordner mit XMLServer und HTTPServer. Liefert den Client-Ordner.
    /// </summary>
    public static string LegeAltesProduktAn( string ADaten, string AName, string AGuid, int APort, bool AMitLogin )
    {
      // The layout is <ADaten>/<AName> holding Client, XMLServer and HTTPServer.
      string LInstall = Path.Combine( ADaten, AName );
      string LClient = Path.Combine( LInstall, "Client" );
      using ( RegistryKey LKey = Registry.LocalMachine.CreateSubKey( @"Software\DBDUI-Verwaltung\" + AName ) )
      {
        LKey.SetValue( "ClientPath", LClient );
        // APort is passed as an int, so the registry stores a numeric value rather than a string.
        LKey.SetValue( "ProductManagerPort", APort );
        LKey.SetValue( "RequestTimeout", 5000 );
        LKey.SetValue( "Connection-Uri", "http://server/" + AName );
        LKey.SetValue( "No-Download-Extension", ".exe;.dll" );
        // The Login subkey and its four binary values are written only when AMitLogin is true.
        if ( AMitLogin )
        {
          using ( RegistryKey LLogin = LKey.CreateSubKey( "Login" ) )
          {
            LLogin.SetValue( "I", new byte[] { 0x0A, 0xFF, 0x01 } );
            LLogin.SetValue( "K", new byte[] { 0x10 } );
            LLogin.SetValue( "N", new byte[] { 0x02, 0x03 } );
            LLogin.SetValue( "P", new byte[] { 0xAB } );
          }
        }
      }

      Schreibe( Path.Combine( LClient, "DBDUI.config" ), "<Config>"
        + Abschnitt( "Produkt", "GUID", AGuid, "Name", AName, "Type", "Katalog" )
        + Abschnitt( "DBDUI", "IconPath", "produkt.ico", "Catalog", "K1", "VersY", "2024", "VersM", "06", "Caption", "Produkt " + AName )
        + "</Config>" );
      Schreibe( Path.Combine( LClient, "BELLATIA.WebBrowser.dll" ), "alt" );
      Schreibe( Path.Combine( LClient, "DBDUI.NET.dll" ), "alt" );

      string LXMLServer = Path.Combine( LInstall, "XMLServer" );
      // Two of the replacement URLs point to /Hilfe/ and /Bilder/ on localhost:81, which match the
      // DocumentAliase in httpserver.config below, while /fremd/ has no alias.
      Schreibe( Path.Combine( LXMLServer, "xmlserver.config" ), "<Config>"
        + Abschnitt( "ResponseReplacement", "HelpPath", "http://localhost:81/Hilfe/index.htm", "Logo", "http://localhost:81/Bilder/logo.gif", "Sonst", "http://localhost:81/fremd/x.htm" )
        + "</Config>" );
      Schreibe( Path.Combine( LXMLServer, "XMLServer.Service.exe.DocumentManager.config" ), "<Service-DM/>" );
      Schreibe( Path.Combine( LXMLServer, "XMLServer.App.exe.XMLLogServer.config" ), "<App-Log/>" );
      SchreibeDotNetCall( LXMLServer, new Version( 4, 0, 1, 7 ) );
      Schreibe( Path.Combine( LInstall, "HTTPServer", "httpserver.config" ), "<Config>"
        + Abschnitt( "DocumentAliase", "/Hilfe/", " C:\\Produkt\\Hilfe\\ ", "/Bilder/", "C:\\Produkt\\Bilder\\" )
        + "</Config>" );
      return LClient;
    }

    /// <summary>
    /// Schreibt eine echte Assembly XMLServer.dotNetCall.dll mit der angegebenen Version.
    /// </summary>
    public static void SchreibeDotNetCall( string AOrdner, Version AVersion )
    {
      AssemblyName LName = new AssemblyName( "XMLServer.dotNetCall" );
      LName.Version = AVersion;
      // AssemblyBuilderAccess.Save with a directory makes Save write the file into AOrdner. Each
      // call defines another dynamic assembly in the current AppDomain.
      AssemblyBuilder LBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly( LName, AssemblyBuilderAccess.Save, AOrdner );
      // The module's file name matches the name passed to Save, so the manifest is written into
      // that single file.
      LBuilder.DefineDynamicModule( "XMLServer.dotNetCall", "XMLServer.dotNetCall.dll" );
      LBuilder.Save( "XMLServer.dotNetCall.dll" );
    }

    /// <summary>
    /// Führt AAktion aus, auf Wunsch mit einem neuen Log wie in TMain.Main; Message-Boxen schließt
    /// ein Timer auf diesem Thread. Liefert die Zahl der geschlossenen Message-Boxen.
    /// </summary>
    public static int Ausfuehren( Action AAktion, bool ANeuesLog = true )
    {
      int LMessageBoxen = 0;
      // A Windows Forms Timer raises Tick on this thread only while messages are pumped, which is
      // the case while a modal message box opened by AAktion runs its message loop.
      using ( Timer LTimer = new Timer() )
      {
        LTimer.Interval = 100;
        LTimer.Tick += delegate
        {
          // OpenForms is copied first because Close removes forms from that collection during the
          // loop.
          foreach ( Form LForm in new System.Collections.ArrayList( Application.OpenForms ) )
          {
            LForm.Close();
            // Every open form is counted, not only message boxes.
            LMessageBoxen++;
          }
        };
        LTimer.Start();
        if ( ANeuesLog )
          TMain.LogWriter = new TLogWriter();
        try
        {
          AAktion();
        }
        finally
        {
          if ( ANeuesLog )
            TMain.LogWriter.Close();
        }
      }
      return LMessageBoxen;
    }
  }

  /// <summary>
  /// Binds the fixture to the collection name used by [Collection("Updater")].
  /// </summary>
  [CollectionDefinition( "Updater" )]
  public class TUpdaterCollection : ICollectionFixture<TUpdaterUmgebung> { }
}
