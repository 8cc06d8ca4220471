/*
 * Finds the framework configuration files of registered products and reads a local ExpressHost
 * folder out of one. GetConfigFiles walks the subkeys of the products key in HKLM and passes each
 * ConfigPath value to AddConfigFiles. GetExpressHostPath then turns the file URL in such a file
 * back into a directory.
 */
using System;
using System.Xml;
using System.Xml.XPath;


namespace nsHTMLBrowserFramework.nsUpdate
{
  internal class TConfigReader
  {
    private const string cFrameworkPath = "HTML.Browser.Framework";
    private const string cFrameworkConfig = "HTMLBrowserFramework.config";


    /// <summary>
    /// Adds one path per version subfolder without checking that the config file exists, so a
    /// caller's Load can fail on some entries. A missing framework folder adds nothing.
    /// </summary>
    private void AddConfigFiles( System.Collections.ArrayList AList, string AConfigPath )
    {
      if ( !System.IO.Directory.Exists( AConfigPath + "\\" + cFrameworkPath ) )
        return;

      string[] LVersionDirs = System.IO.Directory.GetDirectories( AConfigPath + "\\" + cFrameworkPath );

      foreach ( string LVersionDir in LVersionDirs )
      {
        AList.Add( LVersionDir + "\\" + cFrameworkConfig );
      }			
    }


    /// <summary>
    /// Returns null only when the products key is absent. When the key exists but no folders match,
    /// it returns an empty array.
    /// </summary>
    public string[] GetConfigFiles()
    {
      System.Collections.ArrayList LConfigFiles = new System.Collections.ArrayList();

      Microsoft.Win32.RegistryKey LProductsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( @"Software\BELNORO.Products" );
      if ( LProductsKey == null )
        return null;

      try
      {
        string[] LProductNames = LProductsKey.GetSubKeyNames();

        foreach ( string LName in LProductNames )
        {
          Microsoft.Win32.RegistryKey LProductKey = LProductsKey.OpenSubKey( LName );

          try
          {
            string LConfigPath = (string)LProductKey.GetValue( "ConfigPath", "" );
            AddConfigFiles( LConfigFiles, LConfigPath );
          }
          finally
          {
            LProductKey.Close();
          }
        }

        return (string[])LConfigFiles.ToArray( typeof( string ) );
      }
      finally
      {
        LProductsKey.Close();
      }
    }



    public string GetExpressHostPath( string AConfigFile )
    {
      XmlDocument LConfig = new XmlDocument();
      LConfig.XmlResolver = null;
      LConfig.Load( AConfigFile );

      // Only the first ServerUrl under a Connection with FrameMode XMLServerFrameMode1 counts; a
      // missing node gives null.
      XmlElement LUrl = LConfig.SelectSingleNode( "//Connection[@FrameMode='XMLServerFrameMode1']/ServerUrl" ) as XmlElement;
      if ( LUrl == null )
        return null;

      string LServerPath = LUrl.InnerText;
      if ( LServerPath.IndexOf( "file:///" ) != 0 )
        return null;

      LServerPath = LServerPath.Replace( "file:///", "" );
      LServerPath = LServerPath.Replace( "/", "\\" );

      System.IO.FileInfo LInfo = new System.IO.FileInfo( LServerPath );
      if ( !LInfo.Directory.Exists )
        return null;

      return LInfo.DirectoryName;
    }
  }
}
