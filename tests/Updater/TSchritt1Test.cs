/*
 * Tests update step 1, which converts old products registered under DBDUI-Verwaltung in HKLM into
 * the framework layout. A successful run must produce an exact HTMLBrowserFramework.config and
 * ExpressHost files in XMLServer. It must also write renamed service configs with .Backup copies,
 * alias replacements in xmlserver.config, a BELNORO.Products key in place of the old one and a
 * dated backup of old client files. A product made with port 0 takes its server URL from the
 * connection URI. Products lacking a config, login data or client path must stay untouched, make
 * the run return 3 and show up in the log.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  [Collection( "Updater" )]
  public class TSchritt1Test
  {
    /// <summary>
    /// The product is created with this braced lower-case form, and step 1 must write it as
    /// cProduktId, in upper case without braces.
    /// </summary>
    private const string cGuid = "{3f2504e0-4f89-11d3-9a0c-0305e82c3301}";
    private const string cProduktId = "3F2504E0-4F89-11D3-9A0C-0305E82C3301";
    private readonly string _sDaten;

    public TSchritt1Test( TUpdaterUmgebung AUmgebung )
    {
      // Zuruecksetzen returns the data folder under which LegeAltesProduktAn places each old
      // product.
      _sDaten = AUmgebung.Zuruecksetzen();
    }

    private static string FrameworkConfig( string AInstall )
    {
      return Path.Combine( AInstall, "Framework.Configs", "HTML.Browser.Framework", "1.1", "HTMLBrowserFramework.config" );
    }

    private static XmlDocument Lade( string ADatei )
    {
      XmlDocument LDoc = new XmlDocument();
      LDoc.Load( ADatei );
      return LDoc;
    }

    [Fact]
    public void Update_UebernimmtAltesProdukt()
    {
      // The returned path is the client folder; its parent is the install folder that receives
      // Framework.Configs and XMLServer.
      string LClient = TUpdaterUmgebung.LegeAltesProduktAn( _sDaten, "Alt1", cGuid, 8080, true );
      string LInstall = Path.GetDirectoryName( LClient );
      string LXMLServer = Path.Combine( LInstall, "XMLServer" );

      Assert.Equal( 0, TUpdaterUmgebung.Ausfuehren( TFrameworkUpdate_4_0_0_Step_1.Update ) );

      string LServerUrl = "file:///" + ( LInstall + "\\XMLServer\\XMLServer.ExpressHost.exe" ).Replace( "\\", "/" );
      // Comparing OuterXml fixes element order, attribute order and the absence of whitespace, so
      // any reformatting of the written config fails this test.
      Assert.Equal( "<HTMLBrowserFrameworkConfig Version=\"1.1\">"
        + "<Product><GUID>" + cProduktId + "</GUID><Name>Alt1</Name><Type>Katalog</Type></Product>"
        + "<UserInterface><IconPath>produkt.ico</IconPath><Catalog>K1</Catalog><VersY>2024</VersY><VersM>06</VersM><Caption>Produkt Alt1</Caption></UserInterface>"
        + "<Connection CommunicationLogging=\"NO\" FrameMode=\"XMLServerFrameMode1\"><ServerUrl>" + LServerUrl + "</ServerUrl>"
        + "<ServerRequestTimeout>5000</ServerRequestTimeout><NoGoDownloadExtensions>.exe;.dll</NoGoDownloadExtensions></Connection>"
        + "<Login><K>10</K><I>a,ff,1</I><N>2,3</N><P>ab</P></Login>"
        + "</HTMLBrowserFrameworkConfig>", Lade( FrameworkConfig( LInstall ) ).OuterXml );

      // ExpressHost-Dateien mit eingesetzter Version von XMLServer.dotNetCall.dll
      Assert.True( File.Exists( Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe" ) ) );
      Assert.True( File.Exists( Path.Combine( LXMLServer, "BELLATIA.Runtime.MemoryMappedFile.dll" ) ) );
      string LHostConfig = File.ReadAllText( Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe.config" ) );
      Assert.Contains( "newVersion=\"4.0.1.7\"", LHostConfig );
      Assert.DoesNotContain( "@@@", LHostConfig );

      // Service- und App-Configs unter den ExpressHost-Namen, die Quellen als .Backup
      Assert.Equal( "<Service-DM/>", File.ReadAllText( Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe.DocumentManager.config" ) ) );
      Assert.Equal( "<App-Log/>", File.ReadAllText( Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe.XMLLogServer.config" ) ) );
      Assert.False( File.Exists( Path.Combine( LXMLServer, "XMLServer.Service.exe.DocumentManager.config" ) ) );
      Assert.True( File.Exists( Path.Combine( LXMLServer, "XMLServer.Service.exe.DocumentManager.config.Backup" ) ) );
      Assert.True( File.Exists( Path.Combine( LXMLServer, "XMLServer.App.exe.XMLLogServer.config.Backup" ) ) );

      // Ersetzungen über die Aliase des HTTPServers, "___" vor den Pfad-Schlüsseln
      XmlDocument LXMLServerConfig = Lade( Path.Combine( LXMLServer, "xmlserver.config" ) );
      // HelpPath gets the prefix, Logo is rewritten without it, and Sonst keeps its address
      // unchanged.
      Assert.Equal( "___C:\\Produkt\\Hilfe\\", LXMLServerConfig.SelectSingleNode( "//Key[@Name='HelpPath']" ).InnerText );
      Assert.Equal( "C:\\Produkt\\Bilder\\", LXMLServerConfig.SelectSingleNode( "//Key[@Name='Logo']" ).InnerText );
      Assert.Equal( "http://localhost:81/fremd/x.htm", LXMLServerConfig.SelectSingleNode( "//Key[@Name='Sonst']" ).InnerText );
      Assert.True( File.Exists( Path.Combine( LXMLServer, "xmlserver.config.Backup" ) ) );

      // ConfigPath points at the Framework.Configs folder and must end with a backslash.
      using ( RegistryKey LKey = Registry.LocalMachine.OpenSubKey( @"Software\BELNORO.Products\" + cProduktId ) )
        Assert.Equal( LInstall + "\\Framework.Configs\\", LKey.GetValue( "ConfigPath" ) );
      Assert.Null( Registry.LocalMachine.OpenSubKey( @"Software\DBDUI-Verwaltung\Alt1" ) );

      // The backup folder is named after the day of the run as BACKUP_yyyy_MM_dd inside the client
      // folder. DBDUI.NET.dll is moved there rather than copied, as the last two asserts show.
      string LBackup = Path.Combine( LClient, "BACKUP_" + DateTime.Now.ToString( "yyyy_MM_dd" ) );
      Assert.True( File.Exists( Path.Combine( LBackup, "BELLATIA.WebBrowser.dll" ) ) );
      Assert.True( File.Exists( Path.Combine( LBackup, "DBDUI.NET.dll" ) ) );
      Assert.False( File.Exists( Path.Combine( LClient, "DBDUI.NET.dll" ) ) );
    }

    [Fact]
    public void Update_OhneProductManager_NimmtConnectionUriUndLaesstExpressHost()
    {
      // Port 0 leads step 1 to take ServerUrl from the connection URI and to write no ExpressHost
      // files or xmlserver.config backup, while the registry is still converted.
      string LInstall = Path.GetDirectoryName( TUpdaterUmgebung.LegeAltesProduktAn( _sDaten, "Alt2", cGuid, 0, true ) );

      Assert.Equal( 0, TUpdaterUmgebung.Ausfuehren( TFrameworkUpdate_4_0_0_Step_1.Update ) );

      Assert.Equal( "http://server/Alt2", Lade( FrameworkConfig( LInstall ) ).SelectSingleNode( "//Connection/ServerUrl" ).InnerText );
      Assert.False( File.Exists( Path.Combine( LInstall, "XMLServer", "XMLServer.ExpressHost.exe" ) ) );
      Assert.False( File.Exists( Path.Combine( LInstall, "XMLServer", "xmlserver.config.Backup" ) ) );
      Assert.NotNull( Registry.LocalMachine.OpenSubKey( @"Software\BELNORO.Products\" + cProduktId ) );
      Assert.Null( Registry.LocalMachine.OpenSubKey( @"Software\DBDUI-Verwaltung\Alt2" ) );
    }

    [Fact]
    public void Update_OhneConfigLoginOderClientPath_LaesstAltenSchluesselUndProtokolliert()
    {
      // A key with an empty ClientPath is the third broken product, next to the missing
      // DBDUI.config and the product created without login.
      using ( RegistryKey LKey = Registry.LocalMachine.CreateSubKey( @"Software\DBDUI-Verwaltung\OhneClientPath" ) )
        LKey.SetValue( "ClientPath", "" );
      string LOhneConfig = TUpdaterUmgebung.LegeAltesProduktAn( _sDaten, "OhneConfig", cGuid, 8080, true );
      File.Delete( Path.Combine( LOhneConfig, "DBDUI.config" ) );
      string LOhneLogin = TUpdaterUmgebung.LegeAltesProduktAn( _sDaten, "OhneLogin", cGuid, 8080, false );

      // The result 3 matches the three broken products. Each old key must survive, and no
      // BELNORO.Products key is written.
      Assert.Equal( 3, TUpdaterUmgebung.Ausfuehren( TFrameworkUpdate_4_0_0_Step_1.Update ) );

      Assert.NotNull( Registry.LocalMachine.OpenSubKey( @"Software\DBDUI-Verwaltung\OhneClientPath" ) );
      Assert.NotNull( Registry.LocalMachine.OpenSubKey( @"Software\DBDUI-Verwaltung\OhneConfig" ) );
      Assert.NotNull( Registry.LocalMachine.OpenSubKey( @"Software\DBDUI-Verwaltung\OhneLogin" ) );
      Assert.Null( Registry.LocalMachine.OpenSubKey( @"Software\BELNORO.Products\" + cProduktId ) );
      // The product without login gets no framework config and keeps DBDUI.NET.dll, so a failure
      // leaves its files unconverted.
      Assert.False( File.Exists( FrameworkConfig( Path.GetDirectoryName( LOhneLogin ) ) ) );
      Assert.True( File.Exists( Path.Combine( LOhneLogin, "DBDUI.NET.dll" ) ) );

      string LLog = File.ReadAllText( TUpdaterUmgebung.LogDatei );
      Assert.Contains( "Datei [" + LOhneConfig + "\\DBDUI.config] nicht vorhanden", LLog );
      // The other two failures appear in the log only as exception types.
      Assert.Contains( "Fehler: System.NullReferenceException", LLog );
      Assert.Contains( "Fehler: System.ArgumentException", LLog );
    }
  }
}
