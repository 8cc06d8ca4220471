/*
 * Checks step 2 of the framework update against two products registered in the test registry. One
 * has a truncated config and the other has a valid config whose ServerUrl points into its own
 * XMLServer folder. The run must show no message box, must still update that folder, and must log
 * an error for the broken product. The registry, log and data folder come from the shared
 * TUpdaterUmgebung fixture and are reset before every test.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  /// <summary>
  /// Tests in the "Updater" collection run one after another and share one TUpdaterUmgebung,
  /// because they all use the same registry folder, log file and data folder.
  /// </summary>
  [Collection( "Updater" )]
  public class TSchritt2Test
  {
    private readonly string _sDaten;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty data folder
    /// and without the updater's registry keys.
    /// </summary>
    public TSchritt2Test( TUpdaterUmgebung AUmgebung )
    {
      _sDaten = AUmgebung.Zuruecksetzen();
    }

    /// <summary>
    /// Registriert ein Produkt unter BELNORO.Products mit der angegebenen Framework-Config.
    /// </summary>
    private string Registriere( string AProdukt, string AConfig )
    {
      // The config file is written four levels below this folder, but the registry value
      // ConfigPath stores only the Framework.Configs folder itself.
      string LConfigPath = Path.Combine( _sDaten, AProdukt, "Framework.Configs" );
      TUpdaterUmgebung.Schreibe( Path.Combine( LConfigPath, "HTML.Browser.Framework", "1.1", "HTMLBrowserFramework.config" ), AConfig );
      using ( RegistryKey LKey = Registry.LocalMachine.CreateSubKey( @"Software\BELNORO.Products\" + AProdukt ) )
        LKey.SetValue( "ConfigPath", LConfigPath );
      return Path.Combine( _sDaten, AProdukt );
    }

    [Fact]
    public void Update_AktualisiertExpressHostJedesProduktsAuchNachKaputterConfig()
    {
      // The config is cut off after its opening tag, so it cannot be parsed as XML.
      Registriere( "A-Kaputt", "<HTMLBrowserFrameworkConfig" );
      string LXMLServer = Path.Combine( _sDaten, "B-Gut", "XMLServer" );
      // The ServerUrl names the ExpressHost executable in B-Gut's XMLServer folder, and the
      // assertions below expect the update to work in exactly that folder.
      string LServerUrl = "file:///" + Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe" ).Replace( "\\", "/" );
      Registriere( "B-Gut", "<HTMLBrowserFrameworkConfig><Connection FrameMode=\"XMLServerFrameMode1\"><ServerUrl>" + LServerUrl + "</ServerUrl></Connection></HTMLBrowserFrameworkConfig>" );
      // A stale config is put there first, so the assertion on newVersion proves that the file was
      // rewritten.
      TUpdaterUmgebung.Schreibe( Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe.config" ), "<alt/>" );
      TUpdaterUmgebung.SchreibeDotNetCall( LXMLServer, new System.Version( 4, 0, 2, 3 ) );

      // Ausfuehren returns the number of forms it had to close, so 0 means the broken config
      // produced no message box.
      Assert.Equal( 0, TUpdaterUmgebung.Ausfuehren( TFrameworkUpdate_4_0_0_Step_2.Update ) );

      Assert.True( File.Exists( Path.Combine( LXMLServer, "BELLATIA.Runtime.MemoryMappedFile.dll" ) ) );
      Assert.Contains( "newVersion=\"4.0.2.3\"", File.ReadAllText( Path.Combine( LXMLServer, "XMLServer.ExpressHost.exe.config" ) ) );
      // The empty brackets are part of the expected log text.
      Assert.Contains( "Fehler beim updaten des ExpressHost von []", File.ReadAllText( TUpdaterUmgebung.LogDatei ) );
    }
  }
}
