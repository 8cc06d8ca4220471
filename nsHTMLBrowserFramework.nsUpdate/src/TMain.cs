/*
 * Runs the four 4.0.0 update steps in order, framed by log lines. The shared LogWriter is created
 * first because every step writes through it. An exception escaping a step skips all later steps
 * and is logged and shown once; LogWriter is closed in any case.
 */
using System;
using System.Windows.Forms;


namespace nsHTMLBrowserFramework.nsUpdate
{
  public class TMain
  {
    internal static TLogWriter LogWriter;

    [STAThread]
    public static void Main( string[] args )
    {
      LogWriter = new TLogWriter();

      try
      {
        bool LIsX64Architecture = ParseArgument( args );
        
        LogWriter.WriteLog( "" );
        LogWriter.WriteLog( "HTML.Browser.Frameworks aktualisieren ..." );
        TFrameworkUpdate_4_0_0_Step_1.Update();
        TFrameworkUpdate_4_0_0_Step_2.Update();
        TFrameworkUpdate_4_0_0_Step_3.Update( LIsX64Architecture );
        TFrameworkUpdate_4_0_0_Step_4.Update( LIsX64Architecture );
        LogWriter.WriteLog( "HTML.Browser.Frameworks aktualisiert" );
        LogWriter.WriteLog( "" );
      }
      catch ( Exception LException )
      {
        LogWriter.WriteErrorLog( LException.ToString() );
        LogWriter.ShowMessage( "Unbekannter Fehler beim aktualisieren des HTMLBrowserFrameworks." );
      }
      finally
      {
        LogWriter.Close();
      }
    }


    private static bool ParseArgument( string[] AIArgs )
    {
      if ( AIArgs == null ||
           AIArgs.Length <= 0 )
        return false;

      if ( String.IsNullOrEmpty( AIArgs[ 0 ] ) )
        return false;

      // Only the first argument counts: after ToUpper, "x64" gives true, and anything else or no
      // argument gives false.
      return AIArgs[ 0 ].ToUpper() == "X64";
    }

  }
}
