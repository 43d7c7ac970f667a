using System;
using System.Collections.Generic;

namespace Brironix.ERPAnalyser.Schema
{
	/// <summary>
	/// The report that the probes fill.
	/// </summary>
	public class ReportAnalysis
	{
		public CustomAnalysis Custom { get; set; } = new CustomAnalysis();
	}

	/// <summary>
	/// The customisations found in the installation.
	/// </summary>
	public class CustomAnalysis
	{
		public List<SDKModification> SDKModifications { get; set; } = new List<SDKModification>();
	}

	/// <summary>
	/// A custom business object, report or process.
	/// </summary>
	public class SDKModification
	{
		public string ClassName { get; set; }
		public SDKClassType ClassType { get; set; }
		public DateTime? CreateDate { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the class has a definition in zBODef.
		/// </summary>
		public bool InzDef { get; set; }
		public string Description { get; set; }
		public List<FileAsset> FileAssets { get; set; } = new List<FileAsset>();
	}

	public enum SDKClassType
	{
		BO,
		Process,
		Report,
		Simple
	}

	public enum CloudFolderCategoryType
	{
		Custom
	}

	/// <summary>
	/// A file that goes with the report.
	/// </summary>
	public class FileAsset
	{
		public string FilePath { get; set; }
		public CloudFolderCategoryType Category { get; set; }
		public string CloudFolder { get; set; }

		/// <summary>
		/// Creates the file asset.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="category">The category.</param>
		/// <param name="cloudFolder">The cloud folder.</param>
		/// <returns>the file asset.</returns>
		public static FileAsset CreateFileAsset(string filePath, CloudFolderCategoryType category, string cloudFolder)
		{
			return new FileAsset { FilePath = filePath, Category = category, CloudFolder = cloudFolder };
		}
	}
}
