/*
 * Applies one update step that moves a server install to an ExpressHost setup. It copies new host
 * files from the update program's folder and writes the installed dotNetCall assembly version into
 * the host config. It then passes old Service and App config files to the renamer under
 * ExpressHost names, and rewrites response replacement URLs in xmlserver.config to aliases read
 * from httpserver.config. Update is the entry point and runs these steps in that order.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;

namespace nsHTMLBrowserFramework.nsUpdate {

	class TFrameworkUpdate_4_0_0_Step_1_ExpressHost {

		/// <summary>
		/// Maps a replacement URL to an alias value by searching the URL's path and query for each
		/// alias key's Name; the first match returns that key's trimmed text. For example, with
		/// path /docs/help.htm and a key named docs, that key's text is returned. If the string is
		/// not an absolute URI, a key has no Name attribute, or nothing matches, the input comes
		/// back unchanged.
		/// </summary>
		private static string GetAliasOfReplacement(XmlNodeList AAliase, string AOldReplacement) {
			try {
				Uri lUri = new Uri(AOldReplacement);
				string lPath = lUri.PathAndQuery;
				if (lPath != null) {

                    foreach (XmlNode lNode in AAliase)
                    {
						XmlElement lElement = lNode as XmlElement;
						if (lElement != null) {
							var lDocAlias = lElement.Attributes["Name"].Value;
							if (lPath.IndexOf(lDocAlias) > -1) {
								string lReplace = lElement.InnerText;
								if (lReplace != null) {
									return lReplace.Trim();
								}
							}
						}
					}

				}
			}
			catch (Exception) {
			}

			return (AOldReplacement);
		}

		private static void InstallUpdateFiles(string AInstallPath) {
			string lPath;

			lPath = AppDomain.CurrentDomain.BaseDirectory + @"\ExpressHostUpdateFiles\";

			TFileInstaller.Copy(lPath, AInstallPath, @"XMLServer.ExpressHost.exe");
			TFileInstaller.Copy(lPath, AInstallPath, @"XMLServer.ExpressHost.exe.config");
			TFileInstaller.Copy(lPath, AInstallPath, @"BELLATIA.Runtime.MemoryMappedFile.dll");
		}

		private static void CreateServerConfigFiles(string AInstallPath) {
			if (File.Exists(AInstallPath + @"XMLServer.Service.exe.DocumentManager.config")) {
				TFileInstaller.RenameAndBackup(AInstallPath, @"XMLServer.Service.exe.DocumentManager.config", @"XMLServer.ExpressHost.exe.DocumentManager.config");
			}
			if (File.Exists(AInstallPath + @"XMLServer.Service.exe.XMLLogServer.config")) {
				TFileInstaller.RenameAndBackup(AInstallPath, @"XMLServer.Service.exe.XMLLogServer.config", @"XMLServer.ExpressHost.exe.XMLLogServer.config");
			}
			if (File.Exists(AInstallPath + @"XMLServer.App.exe.DocumentManager.config")) {
				// The App files are renamed to the ExpressHost names too, like the Service files.
				TFileInstaller.RenameAndBackup(AInstallPath, @"XMLServer.App.exe.DocumentManager.config", @"XMLServer.ExpressHost.exe.DocumentManager.config");
			}
			if (File.Exists(AInstallPath + @"XMLServer.App.exe.XMLLogServer.config")) {
				TFileInstaller.RenameAndBackup(AInstallPath, @"XMLServer.App.exe.XMLLogServer.config", @"XMLServer.ExpressHost.exe.XMLLogServer.config");
			}
		}

		private static void UpdateServerConfigFiles(string AXMLServerInstallPath, string AHTTPServerInstallPath) {
			string lXMLConfig;
			string lHTTPConfig;

			lXMLConfig = AXMLServerInstallPath + @"xmlserver.config";
			lHTTPConfig = AHTTPServerInstallPath + @"httpserver.config";

			//Sicherung wiederherstellen oder ablegen
			if (File.Exists(lXMLConfig + @".Backup")) {
				// A backup left by an earlier run is copied back first, so repeated runs start
				// from the untouched original; on a first run the backup is made instead.
				File.Copy(lXMLConfig + @".Backup", lXMLConfig, true);
			} else {
				File.Copy(lXMLConfig, lXMLConfig + @".Backup", true);
			}

			//XMLServer
			XmlDocument lDocXMLServerConfig = new XmlDocument();
			lDocXMLServerConfig.Load(lXMLConfig);
			XmlNodeList lNodesDocAlias = lDocXMLServerConfig.SelectNodes(@"//Section[@Name='ResponseReplacement']/Key");

			XmlDocument lDocHTTPServerConfig = new XmlDocument();
			lDocHTTPServerConfig.Load(lHTTPConfig);
			XmlNodeList lNodesAlias = lDocHTTPServerConfig.SelectNodes(@"//Section[@Name='DocumentAliase']/Key");

			foreach (XmlNode lNode in lNodesDocAlias) {
				XmlElement lElement = lNode as XmlElement;
				if (lElement != null) {
					var lDocAlias=  lElement.Attributes["Name"].Value;
					// These four keys, compared case-insensitively, get the prefix ___ before
					// their mapped value; all other keys get the mapped value alone.
					if (lDocAlias.ToUpper() == @"EXTRAINFOPATH" || lDocAlias.ToUpper() == @"HELPPATH" || lDocAlias.ToUpper() == @"NEWPATH" || lDocAlias.ToUpper() == @"PDFPATH") {
						lElement.InnerText = @"___" + GetAliasOfReplacement(lNodesAlias, lElement.InnerText);
					} else {
						lElement.InnerText = GetAliasOfReplacement(lNodesAlias, lElement.InnerText);
					}
				}
			}

			// Only xmlserver.config is saved; httpserver.config is read for its aliases and left
			// as it is.
			lDocXMLServerConfig.Save(lXMLConfig);
		}

		public static void UpdateExpressHostConfig(string AInstallPath) {
			// Throws if the dotNetCall assembly is missing or unreadable, before the config file
			// is touched.
			AssemblyName lName = AssemblyName.GetAssemblyName(AInstallPath + @"XMLServer.dotNetCall.dll");
			string lVersion = lName.Version.ToString();
			

			//Alle Platzhalter in jeder Datei ersetzen
			string lFileContent=@"";
			StreamReader srSource = File.OpenText(AInstallPath + @"XMLServer.ExpressHost.exe.config");
			try {
				lFileContent = srSource.ReadToEnd();
			} finally {
				srSource.Close();
			}

			//Allgemeine Ersetzungen durchführen
			lFileContent = lFileContent.Replace(@"@@@AKT_DONETCALL_VERSION@@@", lVersion);
			
			//Änderungen speichern
			StreamWriter swTarget = File.CreateText(AInstallPath + @"XMLServer.ExpressHost.exe.config");
			try {
				swTarget.Write(lFileContent);
			}
			finally {
				swTarget.Close();
			}
		}

		public static void Update(string AInstallPath) {

			string lXMLServerInstallPath = AInstallPath + @"\XMLServer\";
			string lHTTPServerInstallPath = AInstallPath + @"\HTTPServer\";

			// Copying comes first because UpdateExpressHostConfig reads
			// XMLServer.ExpressHost.exe.config from the install folder.
			InstallUpdateFiles(lXMLServerInstallPath);
			UpdateExpressHostConfig(lXMLServerInstallPath);
			CreateServerConfigFiles(lXMLServerInstallPath);
			UpdateServerConfigFiles(lXMLServerInstallPath, lHTTPServerInstallPath);
		}
	}
}
