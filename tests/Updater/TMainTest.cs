/*
 * Runs the updater entry point without arguments against a machine.config that is cut off after
 * <runtime>, so each XML load throws XmlException. Checks the exit code and the log file beside
 * the executable for step, error and completion lines.
 */
using System.IO;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  [Collection( "Updater" )]
  public class TMainTest
  {
    public TMainTest( TUpdaterUmgebung AUmgebung )
    {
      AUmgebung.Zuruecksetzen();
    }

    [Fact]
    public void Main_ProtokolliertSchritteUndFehlerNebenExe()
    {
      TUpdaterUmgebung.SchreibeMachineConfig( false, "<configuration><runtime>" );

      // Bereinigen und beide Redirects scheitern an der kaputten machine.config.
      Assert.Equal( 3, TUpdaterUmgebung.Ausfuehren( () => TMain.Main( new string[ 0 ] ), false ) );

      string LLog = File.ReadAllText( TUpdaterUmgebung.LogDatei );
      // Each Assert.Contains checks a single line, so the order of entries in the log is not
      // tested.
      Assert.Contains( "> HTML.Browser.Frameworks aktualisieren ...", LLog );
      Assert.Contains( "> .NET-Richtlinien für Assembly [DBDUI.Redirect.Net] löschen ...(x86)", LLog );
      Assert.Contains( "> Fehler beim aktualisieren der .NET-Richtlinien [", LLog );
      Assert.Contains( "> Fehler: System.Xml.XmlException", LLog );
      Assert.Contains( "> .NET-Richtlinien für Assembly [HTML.Browser.Framework] aktualisiert", LLog );
      Assert.Contains( "> HTML.Browser.Frameworks aktualisiert", LLog );
    }
  }
}
