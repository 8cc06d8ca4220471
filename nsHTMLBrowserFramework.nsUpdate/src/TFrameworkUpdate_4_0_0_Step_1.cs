/*
 * Moves each product listed under HKLM Software\DBDUI-Verwaltung into the framework configuration
 * layout. Update reads a product's ClientPath, takes its parent folder as the install path and
 * hands both to UpdateProductConfig. That method turns DBDUI.config and the product's registry
 * values into HTMLBrowserFramework.config, updates the local ExpressHost when a port is set, and
 * registers the product by GUID under the products key. Only when that whole chain returns true
 * are the client files moved to a dated backup folder and the old registry subtree deleted. Errors
 * inside one product's migration are logged through TMain.LogWriter and end only that product.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;


namespace nsHTMLBrowserFramework.nsUpdate
{
  internal class TFrameworkUpdate_4_0_0_Step_1
  {
    /// <summary>
    /// The version folder 1.1 must match the Version attribute in UpdateProductConfig.
    /// </summary>
    private const string cFrameworkPath = "\\Framework.Configs\\HTML.Browser.Framework\\1.1\\";


    /// <summary>
    /// Returns the text of the Key with the given Name inside the Section with the given Name, or
    /// an empty string if either is missing. An empty GUID then makes the Guid constructor in
    /// UpdateProductConfig throw.
    /// </summary>
    private static string GetValue( XmlDocument AXmlDoc, string ASection, string AKey )
    {
      XmlElement LElem = AXmlDoc.SelectSingleNode( @"//Section[@Name='" + ASection + "']/Key[@Name='" + AKey + "']" ) as XmlElement;
      if ( LElem == null )
        return String.Empty;

      return LElem.InnerText;
    }


    private static string GetValue( RegistryKey AProductKey, string AKey, string ADefaultValue )
    {
      // The "as string" cast yields null for a value of another type, and CreateElement then
      // leaves the element without text.
      return AProductKey.GetValue( AKey, ADefaultValue ) as string;
    }


    /// <summary>
    /// The value must be stored as a DWORD because it is unboxed straight to int. The result is its
    /// decimal text; for example, the default 1000 gives "1000".
    /// </summary>
    private static string GetValue( RegistryKey AProductKey, string AKey, int ADefaultValue )
    {
      return ( (int)AProductKey.GetValue( AKey, ADefaultValue ) ).ToString();
    }


    private static XmlElement CreateElement( XmlElement ARootNode, string AName )
    {
      return CreateElement( ARootNode, AName, null );
    }


    /// <summary>
    /// Appends at the end of ARootNode, so the order of calls fixes the element order in the saved
    /// file.
    /// </summary>
    private static XmlElement CreateElement( XmlElement ARootNode, string AName, string AValue )
    {
      XmlElement LElement = ARootNode.OwnerDocument.CreateElement( AName );
      ARootNode.AppendChild( LElement );

      if ( AValue != null )
        LElement.InnerText = AValue;

      return LElement;
    }


    /// <summary>
    /// Writes each byte as lowercase hex without padding, separated by commas; for example, bytes
    /// 0x0A, 0xFF, 0x03 give "a,ff,3". Null or empty input gives an empty string.
    /// </summary>
    private static string TransformBytes( byte[] ABuffer )
    {
      string LResult = "";

      if ( ABuffer == null )
        return LResult;

      foreach ( byte LByte in ABuffer )
      {
        if ( LResult.Length == 0 )
          LResult = LByte.ToString( "x" );
        else
          LResult = LResult + "," + LByte.ToString( "x" );
      }

      return LResult;
    }


    /// <summary>
    /// Moves the file rather than copying it, and creates the backup folder as needed. Every
    /// failure is swallowed: a missing file is skipped, and a move onto a file already backed up
    /// earlier that day leaves the original where it was.
    /// </summary>
    private static void BackupFile( string ABackupPath, string AFileName, string ASourcePath )
    {
      try
      {
        if ( !File.Exists( ASourcePath + "\\" + AFileName ) )
          return;

        Directory.CreateDirectory( ABackupPath );
        File.Move( ASourcePath + "\\" + AFileName, ABackupPath + "\\" + AFileName );
      }
      catch (Exception ) { }
    }


    private static void BackupClientFiles( string AClientPath )
    {
      DateTime LNow = DateTime.Now;
      // Gives one folder per day inside the client folder, named BACKUP_ followed by
      // year_month_day.
      string BackupPath = AClientPath + "\\BACKUP_" + LNow.ToString( "yyyy_MM_dd" );
      BackupFile( BackupPath, "BELLATIA.WebBrowser.dll", AClientPath );
      BackupFile( BackupPath, "BELLATIA.Cryptography.dll", AClientPath );
      BackupFile( BackupPath, "AxInterop.SHDocVw.dll", AClientPath );
      BackupFile( BackupPath, "CmdFrameFile.xml", AClientPath );
      BackupFile( BackupPath, "DBDUI.NET.dll", AClientPath );
      BackupFile( BackupPath, "dbdui.net.log", AClientPath );
      BackupFile( BackupPath, "DBDUI.Types.dll", AClientPath );
      BackupFile( BackupPath, "Interop.SHDocVw.dll", AClientPath );
      BackupFile( BackupPath, "Microsoft.mshtml.dll", AClientPath );
      BackupFile( BackupPath, "stdole.dll", AClientPath );
      BackupFile( BackupPath, "XMLServer.ClientFramework.dll", AClientPath );
      BackupFile( BackupPath, "XMLServer.ProductManager.Types.dll", AClientPath );
      BackupFile( BackupPath, "XMLServer.Remoting.Service.Types.dll", AClientPath );
      BackupFile( BackupPath, "XMLServer.Debugger.Startup.dll", AClientPath );
      BackupFile( BackupPath, "XMLServer.Debugger.Types.dll", AClientPath );
    }


    private static bool UpdateProductRegistry( string AProductId, string AInstallPath )
    {
      try
      {       
        // The key is named by the upper-case GUID from DBDUI.config, not by the old key name.
        // CreateSubKey opens the key if it already exists, and TConfigReader.GetConfigFiles later
        // reads the ConfigPath written here.
        RegistryKey ProductKey = Registry.LocalMachine.CreateSubKey( @"Software\BELNORO.Products\" + AProductId );
        try
        {
          ProductKey.SetValue( "ConfigPath", AInstallPath + "\\Framework.Configs\\" );
          ProductKey.SetValue( "ConfigUrl", "" );
          return true;
        }
        finally
        {
          ProductKey.Close();
        }        
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim aktualisieren der Produkte-Registry [" + AProductId + "]" );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        TMain.LogWriter.ShowMessage( "Fehler beim aktualisieren der Produkte-Registry [" + AProductId + "]" );
        return false;
      }
    }


    private static bool UpdateLoginElement( XmlElement ADocNode, RegistryKey AProductKey )
    {
      try
      {
        // Without a Login subkey LoginKey is null, so the reads and the Close both throw. The
        // catch then returns false, which fails the whole product.
        RegistryKey LoginKey = AProductKey.OpenSubKey( "Login" );
        try
        {
          // Each value is cast to byte[], so it must be stored as binary. A missing value gives
          // null and therefore an empty element.
          byte[] LI = (byte[])LoginKey.GetValue( "I", null );
          byte[] LK = (byte[])LoginKey.GetValue( "K", null );
          byte[] LN = (byte[])LoginKey.GetValue( "N", null );
          byte[] LP = (byte[])LoginKey.GetValue( "P", null );

          XmlElement	LLoginNode = CreateElement( ADocNode, "Login" );
          CreateElement( LLoginNode, "K", TransformBytes( LK ) );
          CreateElement( LLoginNode, "I", TransformBytes( LI ) );
          CreateElement( LLoginNode, "N", TransformBytes( LN ) );
          CreateElement( LLoginNode, "P", TransformBytes( LP ) );
          return true;
        }
        finally
        {
          LoginKey.Close();
        }
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        return false;
      }
    }


    /// <summary>
    /// Returns true whenever it finishes. A ProductManagerPort or RequestTimeout that is not a
    /// DWORD throws instead, and UpdateProductConfig's catch handles it.
    /// </summary>
    private static bool UpdateConnectionElement( XmlElement ADocNode, RegistryKey AProductKey, string AInstallPath, out bool AProductManagerAvailable )
    {      
      XmlElement LConnectionNode = CreateElement( ADocNode, "Connection" );
			LConnectionNode.SetAttribute( "CommunicationLogging", "NO" );
			LConnectionNode.SetAttribute( "FrameMode", "XMLServerFrameMode1" );      

      int LPort = (int)AProductKey.GetValue( "ProductManagerPort", 0 );

      AProductManagerAvailable = ( LPort > 0 );
      if ( AProductManagerAvailable )
      {
        string LPath = AInstallPath + "\\XMLServer\\XMLServer.ExpressHost.exe";
        string LUrl = "file:///" + LPath.Replace( "\\", "/" );

        CreateElement( LConnectionNode, "ServerUrl", LUrl );      
      }
      else
      {
        CreateElement( LConnectionNode, "ServerUrl", GetValue( AProductKey, "Connection-Uri", "" ) );
      }

      CreateElement( LConnectionNode, "ServerRequestTimeout", GetValue( AProductKey, "RequestTimeout", 1000 ) );
      CreateElement( LConnectionNode, "NoGoDownloadExtensions", GetValue( AProductKey, "No-Download-Extension", "" ) );

      return true;
    }


    /// <summary>
    /// Returns true only if every stage succeeds. Any exception is logged, shown and turned into
    /// false, so the caller keeps the old client files and registry entry.
    /// </summary>
    private static bool UpdateProductConfig( string AProductId, RegistryKey AProductKey, string AClientPath, string AInstallPath )
    {
      try
      {      
        if ( !File.Exists( AClientPath + "\\DBDUI.config" ) )
        {
          TMain.LogWriter.WriteErrorLog( "Fehler beim Update der Produktkonfiguration von [" + AProductId + "], Datei [" + AClientPath + "\\DBDUI.config] nicht vorhanden" );
          TMain.LogWriter.ShowMessage( "Fehler beim Update der Produktkonfiguration von [" + AProductId + "], Datei [" + AClientPath + "\\DBDUI.config] nicht vorhanden" );
          return false;
        }

        // The folder is created before anything is read, so a product that fails later still
        // leaves this folder behind.
        Directory.CreateDirectory( AInstallPath + cFrameworkPath );

        XmlDocument LXmlConfig = new XmlDocument();
        // With no resolver, no external DTD or entity is fetched while loading.
        LXmlConfig.XmlResolver = null;
        LXmlConfig.Load( AClientPath + "\\DBDUI.config" );

        // Any accepted GUID text becomes hyphenated upper-case hex. A missing or malformed GUID
        // key throws here.
        Guid LGuid = new Guid( GetValue( LXmlConfig, "Produkt", "GUID" ) );
        string LProductId = LGuid.ToString().ToUpper();

        // -------------------------------------------------
        // HTMLBrowserFramework.config erstellen.
        // -------------------------------------------------

        XmlDocument LXmlHTMLBrowserCfg = new XmlDocument();

        XmlElement LHTMLBrowserCfgNode = LXmlHTMLBrowserCfg.CreateElement( "HTMLBrowserFrameworkConfig" );
        LHTMLBrowserCfgNode.SetAttribute( "Version", "1.1" );
        LXmlHTMLBrowserCfg.AppendChild( LHTMLBrowserCfgNode );


        // Produkt-Daten
        // -------------
        XmlElement LProductNode = CreateElement( LHTMLBrowserCfgNode, "Product" );
        CreateElement( LProductNode, "GUID", LProductId );
        CreateElement( LProductNode, "Name", GetValue( LXmlConfig, "Produkt", "Name" ) );
        CreateElement( LProductNode, "Type", GetValue( LXmlConfig, "Produkt", "Type" ) );

        
        // Darstellungs-Daten
        // -------------
        XmlElement LUserInterfaceNode = CreateElement( LHTMLBrowserCfgNode, "UserInterface" );
        CreateElement( LUserInterfaceNode, "IconPath", GetValue( LXmlConfig, "DBDUI", "IconPath" ) );
        CreateElement( LUserInterfaceNode, "Catalog", GetValue( LXmlConfig, "DBDUI", "Catalog" ) );
        CreateElement( LUserInterfaceNode, "VersY", GetValue( LXmlConfig, "DBDUI", "VersY" ) );
        CreateElement( LUserInterfaceNode, "VersM", GetValue( LXmlConfig, "DBDUI", "VersM" ) );
        CreateElement( LUserInterfaceNode, "Caption", GetValue( LXmlConfig, "DBDUI", "Caption" ) );

        
        // Connection-Daten und ExpressHost
        // --------------------------------
        bool LProductManagerAvailable;
        if ( !UpdateConnectionElement( LHTMLBrowserCfgNode, AProductKey, AInstallPath, out LProductManagerAvailable ) )
        {
          TMain.LogWriter.ShowMessage( "Fehler beim Update der Connection-Daten von [" + AProductId + "]." );
          return false;
        }

        // User-Login-Daten aus der Registry holen
        // --------------------------------
        if ( !UpdateLoginElement( LHTMLBrowserCfgNode, AProductKey ) )
        {
          TMain.LogWriter.ShowMessage( "Fehler beim Update der Login-Daten von [" + AProductId + "]." );
          return false;
        }  


        // The file is saved before the ExpressHost update and the registry entry, so a product is
        // registered only after its file exists.
        LXmlHTMLBrowserCfg.Save( AInstallPath + cFrameworkPath + "HTMLBrowserFramework.config" );

        if ( LProductManagerAvailable )
        {
          TFrameworkUpdate_4_0_0_Step_1_ExpressHost.Update( AInstallPath );       
        }

     
        // This result decides whether Update backs up the client files and deletes the old
        // subtree.
        return UpdateProductRegistry( LProductId, AInstallPath );
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim Update der Produktkonfiguration von [" + AProductId + "]" );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        TMain.LogWriter.ShowMessage( "Unbekannter Fehler beim Update der Produktkonfiguration von [" + AProductId + "], mit Datei [" + AClientPath + "\\DBDUI.config]." );        
        return false;
      }
    }


    /// <summary>
    /// Removes the product's whole old subtree. A failure is logged but not shown, and the update
    /// still counts as done.
    /// </summary>
    private static void RemoveProductFromRegistry( string AProductKey )
    {
      try
      {
        Registry.LocalMachine.DeleteSubKeyTree( @"Software\DBDUI-Verwaltung\" + AProductKey );
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim löschen der DBDUI-Verwaltung von [" + AProductKey + "]" );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
      }
    }


    /// <summary>
    /// A missing source key ends the step at once. A product that fails stays under the old key, so
    /// the next run processes it again.
    /// </summary>
    public static void Update()
    {
      RegistryKey LDBDUIVerwaltung = Registry.LocalMachine.OpenSubKey( @"Software\DBDUI-Verwaltung" );
      if ( LDBDUIVerwaltung == null )
        return;
      try
      {
        string[] LProductNames = LDBDUIVerwaltung.GetSubKeyNames();
        foreach ( string LName in LProductNames )
        {
          RegistryKey LProductKey = LDBDUIVerwaltung.OpenSubKey( LName );
          try
          {
            string LClientPath = (string)LProductKey.GetValue( "ClientPath", "" );
            // The install path is the parent of the client folder; an empty ClientPath or a root
            // folder throws here, and the catch below reports that product and goes on.
            DirectoryInfo LSetupPath = new DirectoryInfo( LClientPath );
            if ( UpdateProductConfig( LName, LProductKey, LClientPath, LSetupPath.Parent.FullName ) )
            {
              BackupClientFiles( LClientPath );
              RemoveProductFromRegistry( LName );
            }
          }
          catch ( Exception LException )
          {
            TMain.LogWriter.WriteLog( "Fehler beim Update der Produktkonfiguration von [" + LName + "]" );
            TMain.LogWriter.WriteErrorLog( LException.ToString() );
            TMain.LogWriter.ShowMessage( "Unbekannter Fehler beim Update der Produktkonfiguration von [" + LName + "]." );
          }
          finally
          {
            LProductKey.Close();
          }
        }
      }
      finally
      {
        LDBDUIVerwaltung.Close();
      }
    }
  }
}
