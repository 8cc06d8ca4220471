/*
 * Copies or swaps files by concatenating path strings, so every directory argument must end with a
 * backslash.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace nsHTMLBrowserFramework.nsUpdate
{
  internal class TFileInstaller
  {
    public static void Copy( string ASourcePath, string AInstallPath, string AFile )
    {    
      File.Copy( ASourcePath + AFile, AInstallPath + AFile, true );
    }


    /// <summary>
    /// Afterwards ATargetFile holds the source's content and the source survives as
    /// ASourceFile.Backup. An earlier .Backup is deleted first so that the Move can succeed.
    /// </summary>
    public static void RenameAndBackup( string APath, string ASourceFile, string ATargetFile )
    {
      try
      {
        File.Delete( APath + ASourceFile + ".Backup" );
      }
      catch ( Exception ) { }
      File.Copy( APath + ASourceFile, APath + ATargetFile, true );
      File.Move( APath + ASourceFile, APath + ASourceFile + ".Backup" );
    }
  }
}
