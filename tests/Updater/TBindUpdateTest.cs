using System.IO;
using System.Xml;
using Xunit;

namespace nsHTMLBrowserFramework.nsUpdate.nsTests
{
  [Collection( "Updater" )]
  public class TBindUpdateTest
  {
    private const string cAsm = " xmlns=\"urn:schemas-microsoft-com:asm.v1\"";
    /// <summary>
    /// Closes the name attribute and the assemblyIdentity tag, so "name=\"X" + cToken forms a
    /// complete element.
    /// </summary>
    private const string cToken = "\" publicKeyToken=\"f55baf3071afa595\" />";
    private const string cAlt = "<configuration><runtime><assemblyBinding" + cAsm + ">"
      + "<dependentAssembly><assemblyIdentity name=\"DBDUI.Redirect.Net" + cToken
      + "<bindingRedirect oldVersion=\"3.0.0.0-3.9.9.9\" newVersion=\"3.5.0.0\" /><bindingRedirect oldVersion=\"2.0.0.0-2.9.9.9\" newVersion=\"2.5.0.0\" /></dependentAssembly>"
      + "<dependentAssembly><assemblyIdentity name=\"HTML.Browser.Framework" + cToken
      + "<bindingRedirect oldVersion=\"4.0.0.0-4.0.0.9999\" newVersion=\"4.0.0.5\" /></dependentAssembly>"
      + "</assemblyBinding></runtime><runtime><gcServer enabled=\"true\" /></runtime></configuration>";

    /// <summary>
    /// xUnit builds a new instance for every test, so the shared Updater collection fixture is
    /// reset before each one. The shared collection also keeps these tests from running in parallel
    /// with TMainTest and TSchritt1Test.
    /// </summary>
    public TBindUpdateTest( TUpdaterUmgebung AUmgebung )
    {
      AUmgebung.Zuruecksetzen();
    }

    private static string Lade( bool AIsX64 )
    {
      XmlDocument LDoc = new XmlDocument();
      LDoc.Load( TUpdaterUmgebung.MachineConfig( AIsX64 ) );
      return LDoc.OuterXml;
    }

    private static void Schritte3und4( bool AIsX64 )
    {
      Assert.Equal( 0, TUpdaterUmgebung.Ausfuehren( delegate
      {
        TFrameworkUpdate_4_0_0_Step_3.Update( AIsX64 );
        TFrameworkUpdate_4_0_0_Step_4.Update( AIsX64 );
      } ) );
    }

    [Fact]
    public void Update_ErsetztAlteRedirectsUndSetztNeue()
    {
      TUpdaterUmgebung.SchreibeMachineConfig( false, cAlt );

      Schritte3und4( false );

      Assert.Equal( "<configuration><runtime><assemblyBinding" + cAsm + ">"
        + "<dependentAssembly><assemblyIdentity name=\"DBDUI.Redirect.Net" + cToken
        + "<bindingRedirect oldVersion=\"4.0.0.0-4.0.0.0\" newVersion=\"4.0.0.0\" /></dependentAssembly>"
        + "<dependentAssembly><assemblyIdentity name=\"HTML.Browser.Framework" + cToken
        + "<bindingRedirect oldVersion=\"4.0.0.0-4.0.0.9999\" newVersion=\"4.0.0.5\" /><bindingRedirect oldVersion=\"4.0.1.0-4.0.1.9999\" newVersion=\"4.0.1.1\" /></dependentAssembly>"
        + "</assemblyBinding><gcServer enabled=\"true\" /></runtime></configuration>", Lade( false ) );
    }

    [Fact]
    public void Update_X64_AendertNurFramework64UndNurWennVorhanden()
    {
      TUpdaterUmgebung.SchreibeMachineConfig( false, cAlt );
      TUpdaterUmgebung.SchreibeMachineConfig( true, "<configuration />" );

      Assert.Equal( 0, TUpdaterUmgebung.Ausfuehren( () => TMain.Main( new string[] { "X64" } ), false ) );

      Assert.Equal( cAlt, Lade( false ) );
      Assert.Equal( "<configuration><runtime><assemblyBinding" + cAsm + ">"
        + "<dependentAssembly><assemblyIdentity name=\"DBDUI.Redirect.Net" + cToken + "<bindingRedirect oldVersion=\"4.0.0.0-4.0.0.0\" newVersion=\"4.0.0.0\" /></dependentAssembly>"
        + "<dependentAssembly><assemblyIdentity name=\"HTML.Browser.Framework" + cToken + "<bindingRedirect oldVersion=\"4.0.1.0-4.0.1.9999\" newVersion=\"4.0.1.1\" /></dependentAssembly>"
        + "</assemblyBinding></runtime></configuration>", Lade( true ) );

      // With the Framework64 folder deleted, the x64 steps must still return 0 without recreating
      // the folder, and the x86 file must stay as written.
      Directory.Delete( Path.Combine( TUpdaterUmgebung.cFrameworkBase, "Framework64" ), true );
      Schritte3und4( true );
      Assert.Equal( cAlt, Lade( false ) );
      Assert.False( Directory.Exists( Path.Combine( TUpdaterUmgebung.cFrameworkBase, "Framework64" ) ) );
    }
  }
}
