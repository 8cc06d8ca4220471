using System.IO;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  [Collection( "Updater" )]
  public class TLogTest
  {
    [Fact]
    public void Updater_SchreibtLogNebenExe()
    {
      string LLog = Path.Combine( TUpdaterUmgebung.BasePath, "HTMLBrowserFrameworkUpdate.log" );
      File.Delete( LLog );
      TUpdaterUmgebung.SchreibeMachineConfig( false, "<configuration><runtime/></configuration>" );

      TUpdaterUmgebung.StarteUpdater( "" );

      string LInhalt = File.ReadAllText( LLog );
      Assert.Contains( "HTML.Browser.Frameworks aktualisieren ...", LInhalt );
      Assert.Contains( ".NET-Richtlinien für Assembly [HTML.Browser.Framework] aktualisiert", LInhalt );
      Assert.Contains( "HTML.Browser.Frameworks aktualisiert", LInhalt );
    }
  }
}
