using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  /// <summary>
  /// Registry in einem eigenen Ordner (MONO_REGISTRY_PATH, vor dem ersten Registry-Zugriff) und
  /// eine eigene machine.config unter /Microsoft.NET, die am Ende wieder entfernt wird.
  /// </summary>
  public class TUpdaterUmgebung : IDisposable
  {
    public const string cFrameworkBase = "/Microsoft.NET";
    public static readonly string BasePath = AppDomain.CurrentDomain.BaseDirectory;
    private readonly bool _bFrameworkBaseVorhanden = Directory.Exists( cFrameworkBase );

    public TUpdaterUmgebung()
    {
      Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", Path.Combine( BasePath, "registry" ) );
    }

    public static string MachineConfig( bool AIsX64 )
    {
      return cFrameworkBase + ( AIsX64 ? "/Framework64" : "/Framework" ) + "/v4.0.30319/CONFIG/machine.config";
    }

    public static void SchreibeMachineConfig( bool AIsX64, string AInhalt )
    {
      Directory.CreateDirectory( Path.GetDirectoryName( MachineConfig( AIsX64 ) ) );
      File.WriteAllText( MachineConfig( AIsX64 ), AInhalt );
    }

    /// <summary>
    /// Startet HTMLBrowserFrameworkUpdate.exe wie ein Benutzer in einem eigenen Prozess.
    /// </summary>
    public static void StarteUpdater( string AArgument )
    {
      ProcessStartInfo LInfo = new ProcessStartInfo( "mono", "\"" + Path.Combine( BasePath, "HTMLBrowserFrameworkUpdate.exe" ) + "\" " + AArgument );
      LInfo.UseShellExecute = false;
      using ( Process LProcess = Process.Start( LInfo ) )
      {
        Assert.True( LProcess.WaitForExit( 60000 ), "Updater wartet (MessageBox?)" );
        Assert.Equal( 0, LProcess.ExitCode );
      }
    }

    public void Dispose()
    {
      if ( !_bFrameworkBaseVorhanden && Directory.Exists( cFrameworkBase ) )
        Directory.Delete( cFrameworkBase, true );
    }
  }

  [CollectionDefinition( "Updater" )]
  public class TUpdaterCollection : ICollectionFixture<TUpdaterUmgebung> { }
}
