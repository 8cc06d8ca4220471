namespace nsHTMLBrowserFramework.nsUpdate
{
  internal class TFrameworkUpdate_4_0_0_Step_4
  {
    public static void Update( bool AIIsx64Architecture )
    {
      TBindUpdate.BindUpdate( AIIsx64Architecture, "HTML.Browser.Framework", "4.0.1.0-4.0.1.9999", "4.0.1.1", "v4.0.30319" );
    }
  }
}
