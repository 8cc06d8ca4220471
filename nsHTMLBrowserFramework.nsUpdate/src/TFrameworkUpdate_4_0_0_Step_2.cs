/*
 * Updates every ExpressHost folder named by a registered framework config. TConfigReader supplies
 * the config paths and each one's server folder. UpdateExpressHost copies two files into that
 * folder from this program's ExpressHostUpdateFiles folder, then calls UpdateExpressHostConfig on
 * it.
 */
using System;


namespace nsHTMLBrowserFramework.nsUpdate
{
  internal class TFrameworkUpdate_4_0_0_Step_2
  {
    public static void UpdateExpressHost( string AServerPath )
    {
      string LSourcePath = AppDomain.CurrentDomain.BaseDirectory + "\\ExpressHostUpdateFiles\\";

      // Copy overwrites existing files and joins paths without a separator, hence the trailing
      // backslash Update adds.
      TFileInstaller.Copy( LSourcePath, AServerPath, "BELLATIA.Runtime.MemoryMappedFile.dll" );
      TFileInstaller.Copy( LSourcePath, AServerPath, "XMLServer.ExpressHost.exe.config" );

      TFrameworkUpdate_4_0_0_Step_1_ExpressHost.UpdateExpressHostConfig( AServerPath );
    }


    public static void Update()
    {
      try
      {
        TConfigReader LConfigReader = new TConfigReader();
        string[] LConfigPaths = LConfigReader.GetConfigFiles();
        if ( LConfigPaths == null )
          return;

        foreach ( string LConfigPath in LConfigPaths )
        {
          string LServerPath = null;

          try
          {
            LServerPath = LConfigReader.GetExpressHostPath( LConfigPath );
            if ( LServerPath == null )
              continue;

            UpdateExpressHost( LServerPath + "\\" );
          }
          catch ( Exception LException )
          {
            TMain.LogWriter.WriteLog( "Fehler beim updaten des ExpressHost von [" + LServerPath + "]" );
            TMain.LogWriter.WriteErrorLog( LException.ToString() );
          }
        }
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim updaten aller ExpressHosts" );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
      }
    }
  }
}
