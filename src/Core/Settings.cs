using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Brironix.ERPAnalyser.Core
{
	/// <summary>
	/// The analyser's settings, read from an XML file whose element names are the property names.
	/// </summary>
	public class Settings
	{
		/// <summary>
		/// Gets or sets the settings in use.
		/// </summary>
		public static Settings Current { get; set; }

		public string BackupScriptsDirectory { get; set; }
		public string BackupDataDirectory { get; set; }
		public EnvironmentSettings CurrentEnvironment { get; set; }

		/// <summary>
		/// Loads the settings from the specified file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>the loaded settings.</returns>
		public static Settings Load(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
			{
				return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
			}
		}
	}

	/// <summary>
	/// The ERP installation that is analysed.
	/// </summary>
	public class EnvironmentSettings
	{
		public bool IsPreE10 { get; set; }
		public bool IsE10 { get; set; }
		public int DBLevel { get; set; }

		/// <summary>
		/// Gets or sets the folders of the PROPATH, separated by commas.
		/// </summary>
		public string ProPath { get; set; }
		public string SQLDefaultConnectionString { get; set; }

		/// <summary>
		/// Gets or sets the assembly-qualified name of the ADO.NET connection class; empty means
		/// SqlConnection.
		/// </summary>
		public string SQLConnectionType { get; set; }
		public List<string> AssemblyFileSystem { get; set; } = new List<string>();
		public List<string> ExternalsStorage { get; set; } = new List<string>();
	}
}
