/*
 * Adds, updates or removes assembly binding redirects in the .NET machine.config files of one
 * architecture. BindUpdate and BindCleanup pick the Framework or Framework64 folder beside the
 * Windows system folder, scan the version folders whose name matches ADotNetVersion, and handle
 * each CONFIG\machine.config on its own. An update merges the runtime elements and then finds or
 * creates assemblyBinding, dependentAssembly and assemblyIdentity for the assembly with a fixed
 * public key token. It then sets or appends a bindingRedirect and saves the file. Cleanup removes
 * that assembly's redirects. The methods share no state, and every error is logged through
 * TMain.LogWriter instead of being passed to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;


namespace nsHTMLBrowserFramework.nsUpdate
{
  /// <summary>
  /// Only static members and no fields, so calls do not depend on each other and each file is
  /// loaded and saved on its own.
  /// </summary>
  internal class TBindUpdate
  {
    /// <summary>
    /// Joins all configuration/runtime elements into the first one, so the later search for
    /// assemblyBinding sees every entry; if none exists, an empty runtime element is added.
    /// </summary>
    private static XmlNode MergeRuntimeElements( XmlDocument AXmlDoc, XmlNamespaceManager AXMLNS )
    {
      // The first runtime under configuration in document order is the one that is kept, and all
      // other runtime elements are folded into it.
      XmlElement LRuntimeNode = AXmlDoc.SelectSingleNode( @"//configuration/runtime", AXMLNS ) as XmlElement;
      if ( LRuntimeNode == null )
      {
        // The new runtime element has no namespace, like configuration itself, and is appended as
        // the last child of the root; with nothing to merge it is returned at once.
        XmlElement LRuntimeOwner = AXmlDoc.CreateElement( "runtime" );
        AXmlDoc.DocumentElement.AppendChild( LRuntimeOwner );
        return LRuntimeOwner;
      }

      XmlNodeList LRuntimeNodes = AXmlDoc.SelectNodes( @"//configuration/runtime", AXMLNS );
      // Copied to an array first because the loop removes runtime elements from the document while
      // it runs.
      foreach ( XmlElement LRuntimeNodeTmp in LRuntimeNodes.Cast<XmlElement>().ToArray() )
      {
        if ( LRuntimeNodeTmp != LRuntimeNode )
        {
          // Each child is cloned deeply and appended after the kept element's own children,
          // keeping their order; for example runtime A(x) and runtime B(y, z) become A(x, y, z).
          foreach ( XmlNode LAssembly in LRuntimeNodeTmp.ChildNodes )
          {
            LRuntimeNode.AppendChild( LAssembly.CloneNode( true ) );
          }

          // The duplicate is removed from the root element after all of its children have been
          // copied.
          AXmlDoc.DocumentElement.RemoveChild( LRuntimeNodeTmp );
        }
      }

      return LRuntimeNode;
    }


    private static void UpdateBindingRedirect( XmlElement ADependent, XmlNamespaceManager ANamespaceManager, string ANamespace, string AAssemblyVersionRange, string AAssemblyVersion )
    {
      // The match is on the exact oldVersion string, so a redirect with a different range stays
      // and a new one is added next to it; a match only gets newVersion set.
      XmlElement LRedirect = ADependent.SelectSingleNode( "./asm:bindingRedirect[@oldVersion='" + AAssemblyVersionRange + "']", ANamespaceManager ) as XmlElement;
      if ( LRedirect != null )
      {
        LRedirect.Attributes[ "oldVersion" ].Value = AAssemblyVersionRange;
        LRedirect.Attributes[ "newVersion" ].Value = AAssemblyVersion;
        return;
      }
      
      // Created in ANamespace so that the asm: queries of later runs match it; an element without
      // that namespace would not be found, and another redirect would be added.
      LRedirect = ADependent.OwnerDocument.CreateElement( "bindingRedirect", ANamespace );
      ADependent.AppendChild( LRedirect );
      LRedirect.SetAttribute( "oldVersion", AAssemblyVersionRange );
      LRedirect.SetAttribute( "newVersion", AAssemblyVersion );
    }


    /// <summary>
    /// For example a system folder of C:\Windows\System32 gives
    /// C:\Windows\System32\..\Microsoft.NET\Framework64\.
    /// </summary>
    private static void UpdateMachineConfigs_x64( string AAssemblyName, string AAssemblyVersionRange, string AAssemblyVersion, string ADotNetVersion )
    {
      // On systems without a Framework64 folder the x64 update does nothing.
      string LMachineConfigBase = Environment.GetFolderPath( Environment.SpecialFolder.System ) + "\\..\\Microsoft.NET\\Framework64\\";
      if ( !Directory.Exists( LMachineConfigBase ) )
        return;

      UpdateMachineConfigs( LMachineConfigBase, AAssemblyName, AAssemblyVersionRange, AAssemblyVersion, ADotNetVersion );
    }


    private static void UpdateMachineConfigs_x86(string AAssemblyName, string AAssemblyVersionRange, string AAssemblyVersion, string ADotNetVersion)
    {
      // There is no existence check here, so a missing Framework folder makes GetDirectories
      // throw, and BindUpdate's catch logs the error.
      string LMachineConfigBase = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\..\\Microsoft.NET\\Framework\\";      
      UpdateMachineConfigs(LMachineConfigBase, AAssemblyName, AAssemblyVersionRange, AAssemblyVersion, ADotNetVersion);
    }


    private static void UpdateMachineConfigs( string AIMachineConfigBase, string AAssemblyName, string AAssemblyVersionRange, string AAssemblyVersion, string ADotNetVersion )
    {
      // ADotNetVersion is used as a search pattern, so only a folder with exactly that name, such
      // as "v4.0.30319", is processed.
      string[] LDirectories = Directory.GetDirectories( AIMachineConfigBase, ADotNetVersion );
      // When no folder matches, nothing is changed and no per-file log line is written.
      foreach ( string LDirectory in LDirectories )
      {
        // A version folder without CONFIG\machine.config is skipped without a message.
        if ( File.Exists( LDirectory + "\\CONFIG\\machine.config" ) )
        {
          UpdateFrameworkMachineConfig( AAssemblyName, AAssemblyVersionRange, AAssemblyVersion, LDirectory + "\\CONFIG\\machine.config" );
        }
      }
    }

    private static void UpdateFrameworkMachineConfig( string AAssemblyName, string AAssemblyVersionRange, string AAssemblyVersion, string AMachineConfig )
    {
      try
      {
        XmlDocument LMachineConfigDoc = new XmlDocument();
        // With no resolver, Load does not fetch external resources such as DTDs that the file
        // refers to.
        LMachineConfigDoc.XmlResolver = null;
        LMachineConfigDoc.Load( AMachineConfig );

        XmlNamespaceManager LNamspaceManager = new XmlNamespaceManager( LMachineConfigDoc.NameTable );
        // The asm prefix is used only in XPath queries, and LNamespace is used when elements are
        // created; both must hold the same URI or new elements will not match later queries.
        LNamspaceManager.AddNamespace( "asm", "urn:schemas-microsoft-com:asm.v1" );
        string LNamespace = "urn:schemas-microsoft-com:asm.v1";

        // The merge only changes the document in memory; it reaches the disk together with the
        // other changes at Save.
        XmlNode LRuntimeNode = MergeRuntimeElements( LMachineConfigDoc, LNamspaceManager );

        // The "//" path searches the whole document, not just LRuntimeNode, so the first
        // assemblyBinding in the file is used.
        XmlNode LBinding = LRuntimeNode.SelectSingleNode( @"//asm:assemblyBinding", LNamspaceManager );
        XmlElement LAssemblyNode;
        // Without an assemblyBinding, one is created in the runtime element, and LRuntimeNode then
        // points at the binding element in both branches.
        if ( LBinding == null )
        {
          LAssemblyNode = LMachineConfigDoc.CreateElement( "assemblyBinding", LNamespace );
          LRuntimeNode.AppendChild( LAssemblyNode );
          LRuntimeNode = LAssemblyNode;
        }
        else
        {
          LRuntimeNode = LBinding;
        }

        // Dependent assemblies are matched by name and this public key token; anything with
        // another token is left alone, and a new one is created with this token.
        XmlElement LDependendAssemblyNode = LRuntimeNode.SelectSingleNode( "./asm:dependentAssembly/asm:assemblyIdentity[@name='" + AAssemblyName + "' and @publicKeyToken='f55baf3071afa595']/..", LNamspaceManager ) as XmlElement;
        XmlElement LIdentity;
        // When a matching identity exists it is left unchanged; only a newly created
        // dependentAssembly gets an identity with the name and token.
        if ( LDependendAssemblyNode == null )
        {
          LDependendAssemblyNode = LMachineConfigDoc.CreateElement( "dependentAssembly", LNamespace );
          LRuntimeNode.AppendChild( LDependendAssemblyNode );

          LIdentity = LMachineConfigDoc.CreateElement( "assemblyIdentity", LNamespace );
          LDependendAssemblyNode.AppendChild( LIdentity );
          LIdentity.SetAttribute( "name", AAssemblyName );
          LIdentity.SetAttribute( "publicKeyToken", "f55baf3071afa595" );
        }

        // A redirect with the same oldVersion is updated in place; any other range gets a new
        // redirect next to the existing ones.
        UpdateBindingRedirect( LDependendAssemblyNode, LNamspaceManager, LNamespace, AAssemblyVersionRange, AAssemblyVersion );

        // The file is written only after all changes succeed; any exception before this leaves
        // machine.config as it was.
        LMachineConfigDoc.Save( AMachineConfig );

        TMain.LogWriter.WriteLog( ".NET-Richtlinien [" + AMachineConfig + "] für Assembly [" + AAssemblyName + "] " );
        TMain.LogWriter.WriteLog( ".NET-Richtlinien wurden erfolgreich aktualisiert" );
      }
      catch ( Exception LException )
      {
        // The error stays with this one file; the caller's loop goes on to the next matching
        // version folder.
        TMain.LogWriter.WriteLog( "Fehler beim aktualisieren der .NET-Richtlinien [" + AMachineConfig + "] für Assembly [" + AAssemblyName + "] " );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        TMain.LogWriter.ShowMessage( "Fehler beim aktualisieren der .NET-Richtlinien [" + AMachineConfig + "] für Assembly [" + AAssemblyName + "] " );
      }
    }


    /// <summary>
    /// Loads the file in the same way as the update, without a resolver, but never merges runtime
    /// elements or creates any.
    /// </summary>
    private static void CleanupFrameworkMachineConfig( string AAssemblyName, string AMachineConfig )
    {
      try
      {
        XmlDocument LMachineConfigDoc = new XmlDocument();
        LMachineConfigDoc.XmlResolver = null;
        LMachineConfigDoc.Load( AMachineConfig );

        XmlNamespaceManager LNamspaceManager = new XmlNamespaceManager( LMachineConfigDoc.NameTable );
        LNamspaceManager.AddNamespace( "asm", "urn:schemas-microsoft-com:asm.v1" );

        // Removes every bindingRedirect for this assembly but keeps its dependentAssembly and
        // assemblyIdentity, so a later BindUpdate can reuse them; SelectNodes never returns null
        // here, so when nothing matches the file is still saved unchanged.
        XmlNodeList LDeprecatedNodes = LMachineConfigDoc.SelectNodes( "//configuration/runtime/asm:assemblyBinding/asm:dependentAssembly/asm:assemblyIdentity[@name='" + AAssemblyName + "' and @publicKeyToken='f55baf3071afa595']/../asm:bindingRedirect", LNamspaceManager );
        if ( LDeprecatedNodes == null )
          return;

        // Copied to an array before removal so that the node list is not walked while nodes are
        // being taken out.
        foreach ( XmlNode LIter in LDeprecatedNodes.Cast<XmlNode>().ToArray() )
        {
          // Each redirect is removed from its own dependentAssembly parent, so redirects in
          // several matching dependentAssembly elements are all removed.
          LIter.ParentNode.RemoveChild( LIter );
        }

        LMachineConfigDoc.Save( AMachineConfig );

        TMain.LogWriter.WriteLog( ".NET-Richtlinien [" + AMachineConfig + "] für Assembly [" + AAssemblyName + "] " );
        TMain.LogWriter.WriteLog( ".NET-Richtlinien wurden erfolgreich aktualisiert" );
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim aktualisieren der .NET-Richtlinien [" + AMachineConfig + "] für Assembly [" + AAssemblyName + "] " );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        TMain.LogWriter.ShowMessage( "Fehler beim aktualisieren der .NET-Richtlinien [" + AMachineConfig + "] für Assembly [" + AAssemblyName + "] " );
      }
    }


    /// <summary>
    /// Errors in folder lookup are caught here, while errors in single machine.config files are
    /// handled per file; neither one stops the caller.
    /// </summary>
    public static void BindUpdate( bool AIIsx64Architecture, string AAssemblyName, string AAssemblyVersionRange, string AAssemblyVersion, string ADotNetVersion )
    {
      try
      {
        // The architecture text is used only in the log line below.
        string LArchitecture = "x86";
        if ( AIIsx64Architecture )
          LArchitecture = "x64";

        TMain.LogWriter.WriteLog( "" );
        TMain.LogWriter.WriteLog( string.Format( ".NET-Richtlinien für Assembly [" + AAssemblyName + "] aktualisieren ...({0})", LArchitecture ) );

        // Only one of the two folder trees is handled per call, so both architectures need two
        // calls.
        if ( AIIsx64Architecture )
          UpdateMachineConfigs_x64( AAssemblyName, AAssemblyVersionRange, AAssemblyVersion, ADotNetVersion );
        else
          UpdateMachineConfigs_x86( AAssemblyName, AAssemblyVersionRange, AAssemblyVersion, ADotNetVersion );

        TMain.LogWriter.WriteLog( ".NET-Richtlinien für Assembly [" + AAssemblyName + "] aktualisiert" );
        TMain.LogWriter.WriteLog( "" );
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim aktualisieren der .NET-Richtlinien für Assembly [" + AAssemblyName + "]" );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        TMain.LogWriter.ShowMessage( "Fehler beim aktualisieren der .NET-Richtlinien für Assembly [" + AAssemblyName + "]" );
      }
    }

    /// <summary>
    /// Mirrors BindUpdate, but needs no version values, because it removes every redirect for the
    /// assembly whatever its range.
    /// </summary>
    public static void BindCleanup( bool AIIsx64Architecture, string AAssemblyName, string ADotNetVersion )
    {
      try
      {
        string LArchitecture = "x86";
        if ( AIIsx64Architecture )
          LArchitecture = "x64";

        TMain.LogWriter.WriteLog( "" );
        TMain.LogWriter.WriteLog( string.Format( ".NET-Richtlinien für Assembly [" + AAssemblyName + "] löschen ...({0})", LArchitecture ) );

        if ( AIIsx64Architecture )
          CleanupMachinConfigs_x64( AAssemblyName, ADotNetVersion );
        else
          CleanupMachinConfigs_x86( AAssemblyName, ADotNetVersion );

        TMain.LogWriter.WriteLog( ".NET-Richtlinien für Assembly [" + AAssemblyName + "] gelöscht" );
        TMain.LogWriter.WriteLog( "" );
      }
      catch ( Exception LException )
      {
        TMain.LogWriter.WriteLog( "Fehler beim löschen der .NET-Richtlinien für Assembly [" + AAssemblyName + "]" );
        TMain.LogWriter.WriteErrorLog( LException.ToString() );
        TMain.LogWriter.ShowMessage( "Fehler beim löschen der .NET-Richtlinien für Assembly [" + AAssemblyName + "]" );
      }
    }


    private static void CleanupMachinConfigs_x64( string AAssemblyName, string ADotNetVersion )
    {
      // As with the x64 update, a system without a Framework64 folder returns here and removes
      // nothing.
      string LMachineConfigBase = Environment.GetFolderPath( Environment.SpecialFolder.System ) + "\\..\\Microsoft.NET\\Framework64\\";
      if ( !Directory.Exists( LMachineConfigBase ) )
        return;

      CleanupMachinConfigs( LMachineConfigBase, AAssemblyName, ADotNetVersion );
    }


    private static void CleanupMachinConfigs_x86( string AAssemblyName, string ADotNetVersion )
    {
      string LMachineConfigBase = Environment.GetFolderPath( Environment.SpecialFolder.System ) + "\\..\\Microsoft.NET\\Framework\\";
      // As in the x86 update, a missing folder makes GetDirectories throw, and BindCleanup's catch
      // logs it.
      CleanupMachinConfigs( LMachineConfigBase, AAssemblyName, ADotNetVersion );
    }


    private static void CleanupMachinConfigs( string AMachineConfigBase, string AAssemblyName, string ADotNetVersion )
    {
      // The version name is used as a search pattern here too, so only folders that match it are
      // cleaned.
      string[] LDirectories = Directory.GetDirectories( AMachineConfigBase, ADotNetVersion );
      foreach ( string LDirectory in LDirectories )
      {
        if ( File.Exists( LDirectory + "\\CONFIG\\machine.config" ) )
        {
          CleanupFrameworkMachineConfig( AAssemblyName, LDirectory + "\\CONFIG\\machine.config" );
        }
      }
    }
  }
}
