namespace nsHTMLBrowserFramework.nsUpdate
{
  internal class TFrameworkUpdate_4_0_0_Step_3
  {
    public static void Update( bool AIIsx64Architecture )
    {
      // Existing redirects for this assembly are removed first, so the single redirect added next
      // is the only one left in each machine.config.
      TBindUpdate.BindCleanup( AIIsx64Architecture, "DBDUI.Redirect.Net", "v4.0.30319" );
      TBindUpdate.BindUpdate( AIIsx64Architecture, "DBDUI.Redirect.Net", "4.0.0.0-4.0.0.0", "4.0.0.0", "v4.0.30319" );
    }    
  }
}
