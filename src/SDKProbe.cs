/*
 * Finds customer-built business objects, reports and processes on disk and records each class once
 * as an SDKModification. RunInternal first loads SDK definitions and fills _boNames and
 * _systemDefPaths, the shipped system classes to skip. Before E10 it uses a text cache and scans
 * PROPATH for .p and .r files; in E10 it queries SQL and scans .dll files. It then calls
 * AnalyseDirectory for each search directory, which depends on those fields already being set.
 * Before E10, readable source beside each class is also copied through GenerateFileAsset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Schema;
using Brironix.ERPAnalyser.ProgressFileInfo;

namespace Brironix.ERPAnalyser.Probe
{
	/// <summary>
	/// Responsible for analysing the custom SDKs
	/// </summary>
	public class SDKProbe : ProbeBase
	{
		#region Private data members

		/// <summary>
		/// Lowercased folder or namespace segments that AnalyseDirectory accepts as a class type.
		/// </summary>
		readonly string[] _supportedBoTypes = new[] { "bo", "rpt", "proc" };
		/// <summary>
		/// Compared with lowercased SystemDef ClassType in E10, so BOPath only ever receives one of
		/// these.
		/// </summary>
		readonly string[] _supportedClassTypes = new[] { "bo", "simple", "report", "process" };
		/// <summary>
		/// Substrings matched case-insensitively against '\'-normalised full paths: "\Name\" before
		/// E10, "Type Name" from SQL in E10.
		/// </summary>
		string[] _boNames;
		/// <summary>
		/// In the E9 layout, each class has its own folder, so the type comes from the grandparent
		/// directory.
		/// </summary>
		bool _isE9;
		/// <summary>
		/// E.g. type "Report", class "MyRpt": "rpt\MyRpt" before E9, "rpt\MyRpt\MyRpt" in E9,
		/// "rpt.MyRpt" in E10.
		/// </summary>
		string[] _systemDefPaths;
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the name of the probe.
		/// </summary>
		/// <value>
		/// The name of the probe.
		/// </value>
		public override string ProbeName
		{
			get { return "Software Development Kit (SDK)"; }
		}


		#endregion

		#region Private Core Methods

		/// <summary>
		/// Runs the internal.
		/// </summary>
		/// <param name="reportAnalysis">The report analysis.</param>
		protected override void RunInternal(ReportAnalysis reportAnalysis)
		{
			SDKData sdkData = Utils.RunProbeScript<SDKData>("SDK");

			if (Settings.Current.CurrentEnvironment.IsPreE10)
			{
				// One name per line is expected; if the file is missing, the whole probe stops.
				string cachedBOFile = Path.Combine(Settings.Current.BackupScriptsDirectory, "BONames.txt");
				if (File.Exists(cachedBOFile) == false)
				{
					throw new FileNotFoundException(string.Format("BO Names Cache not found in {0}.", cachedBOFile));
				}
				// Change the list of BO Names to a 'search string' eg PublicAPIWrappers.w can be generated from TLX files
				_boNames = File.ReadAllLines(cachedBOFile).Select(n => string.Format("\\{0}\\", n)).ToArray();
				_isE9 = false;
				// DBLevel 90000 or above selects the E9 folder layout. BOPath throws on an unknown
				// ClassType, which ends the run.
				if (Settings.Current.CurrentEnvironment.DBLevel >= 90000)
				{
					_isE9 = true;
					_systemDefPaths = sdkData.SystemDefs.Select(s => string.Format("{0}\\{1}\\{2}", this.BOPath(s.ClassType), s.ClassName, s.ClassName)).ToArray();
				}
				else
				{
					_systemDefPaths = sdkData.SystemDefs.Select(s => string.Format("{0}\\{1}", this.BOPath(s.ClassType), s.ClassName)).ToArray();
				}
				if (_systemDefPaths == null)
				{
					throw new Exception("Unable to determine System BO Relative Paths.");
				}

				// Entries whose path contains "bpm" in any case are dropped, and missing
				// directories are skipped.
				var editSourcePaths = Settings.Current.CurrentEnvironment.ProPath.Split(',').Where(p => (p.ToLower().Contains("bpm") == false));
				foreach (var path in editSourcePaths)
				{
					if (Directory.Exists(path) == false)
						continue;

					// .p files are scanned before .r files, so a class found in both is recorded
					// from its .p file.
					AnalyseDirectory(reportAnalysis, sdkData, path, ".p");
					AnalyseDirectory(reportAnalysis, sdkData, path, ".r");
				}
			}
			else if (Settings.Current.CurrentEnvironment.IsE10)
			{
				string sqlStatement = @"select ClassType + ' ' + ClassName as Name from Ice.zBODef where ClassType IN ('BO', 'Process', 'Report') and SystemFlag = 1";

				// Each row yields e.g. "BO Customer".
				_boNames = Utils.ExecuteSQLQueryIntoTable(Settings.Current.CurrentEnvironment.SQLDefaultConnectionString, sqlStatement, -1).AsEnumerable().Select(r => r.Field<string>("Name")).ToArray();

				var searchPaths = new List<string>();
				searchPaths.AddRange(Settings.Current.CurrentEnvironment.AssemblyFileSystem);
				searchPaths.AddRange(Settings.Current.CurrentEnvironment.ExternalsStorage);
				// E.g. Process "ARInvoice" becomes "proc.ARInvoice", which matches a file such as
				// "Erp.Proc.ARInvoice.dll" case-insensitively.
				_systemDefPaths = sdkData.SystemDefs.Where(x => _supportedClassTypes.Contains(x.ClassType.ToLower())).Select(s => string.Format("{0}.{1}", this.BOPath(s.ClassType), s.ClassName)).ToArray();

				foreach (var searchPath in searchPaths)
				{
					AnalyseDirectory(reportAnalysis, sdkData, searchPath, ".dll");
				}
			}
		}

		/// <summary>
		/// Analyses the directory.
		/// </summary>
		private void AnalyseDirectory(ReportAnalysis reportAnalysis, SDKData sdkData, string directoryName, string extension)
		{

			IEnumerable<string> filesToAnalyse = null;
			
			if (Settings.Current.CurrentEnvironment.IsPreE10)
			{
				// pre 10.1.5 source and xcode, as well as BPM files
				// could be interspersed everywhere in the PROPATH
				filesToAnalyse = Directory.GetFiles(directoryName, string.Format("*{0}", extension), SearchOption.AllDirectories)
					.Where(f => {
						// Only files under a bo, rpt or proc folder count, and Upgrade904 copies
						// are excluded.
						// Paths are compared with '\' whatever the machine's separator.
						f = f.Replace(Path.DirectorySeparatorChar, '\\');
						// E.g. "C:\src\bo\Cust\Cust.p" passes, while anything under "\Upgrade904\"
						// is rejected even if it contains "\bo\".
						return (f.IndexOf("\\bo\\", StringComparison.InvariantCultureIgnoreCase) > -1
							|| f.IndexOf("\\rpt\\", StringComparison.InvariantCultureIgnoreCase) > -1
							|| f.IndexOf("\\proc\\", StringComparison.InvariantCultureIgnoreCase) > -1)
							&& f.IndexOf("\\Upgrade904\\", StringComparison.InvariantCultureIgnoreCase) == -1;
					}
				).ToList();
			}
			else if (Settings.Current.CurrentEnvironment.IsE10)
			{
				filesToAnalyse = Directory.GetFiles(directoryName, string.Format("*{0}", extension), SearchOption.AllDirectories)
					.Where(f =>
					{
						// E.g. "Erp.BO.MyThing.dll" passes and "Erp.Internal.BO.X.dll" does not;
						// the matching ignores case.
						return (f.IndexOf(".BO.", StringComparison.InvariantCultureIgnoreCase) > -1
							|| f.IndexOf(".Rpt.", StringComparison.InvariantCultureIgnoreCase) > -1
							|| f.IndexOf(".Proc.", StringComparison.InvariantCultureIgnoreCase) > -1)
							&& f.IndexOf(".Internal.", StringComparison.InvariantCultureIgnoreCase) == -1;
					}
				).ToList();
			}
			else
			{
				throw new InvalidOperationException("Invalid environment type.");
			}

			foreach (var file in filesToAnalyse)
			{
				#region Class Name	Type and File Creation
				System.IO.FileInfo fi = new System.IO.FileInfo(file);
				// Normalising separators lets the '\'-based patterns in both exclusion lists
				// match.
				string comparedPath = fi.FullName.Replace(Path.DirectorySeparatorChar, '\\');
				if (_boNames.Any(n => comparedPath.IndexOf(n, StringComparison.InvariantCultureIgnoreCase) > -1) == false
					&& _systemDefPaths.Any(s => comparedPath.IndexOf(s, StringComparison.InvariantCultureIgnoreCase) > -1) == false)
                {
                    String className;
                    className = System.IO.Path.GetFileNameWithoutExtension(fi.FullName);
					#region Fix Progress AppServers now having a namespace
					if (Settings.Current.CurrentEnvironment.IsE10)
                    {
                        // Keeps the text after the last dot: "Erp.BO.MyThing" becomes "MyThing". A
                        // name whose only dot is at index 0 is kept whole.
                        int periodIdx = className.LastIndexOf('.');
                        if (periodIdx > 0)
                        {
                            className = className.Substring(periodIdx + 1);
                        }
                    }
					#endregion

                    String boType = null;
					#region evaluate the className and the boType
					if (Settings.Current.CurrentEnvironment.IsPreE10)
					{
						if (_isE9)
						{
							// For "...\bo\Cust\Cust.p" this gives "bo". Files whose folder is not
							// named after the class are skipped.
							boType = fi.Directory.Parent.Name;
							if (fi.Directory.Name.Equals(className, StringComparison.InvariantCultureIgnoreCase) == false) { continue; }
						}
						else
						{
							// For "...\rpt\MyRpt.p" this gives "rpt".
							boType = fi.Directory.Name;
						}
					}

					else if (Settings.Current.CurrentEnvironment.IsE10)
                        {
                            String[] boTypes = System.IO.Path.GetFileNameWithoutExtension(fi.FullName).Split(new[] { '.' });
                            // The type is the second-last segment: "Erp.BO.MyThing" gives "BO". A
                            // name with no dot gives "", which is then rejected.
                            boType = boTypes.Length < 2 ? "" : boTypes[boTypes.Length - 2];
                        }                    
					#endregion
                    // Lowercasing lets "BO", "Rpt" and "Proc" match _supportedBoTypes.
                    boType = boType.ToLower();

                    if (_supportedBoTypes.Contains(boType))
                    {
						#region Ignore Duplicate Modifications
						// A class already recorded, from any earlier directory or extension, is
						// ignored, so the first file found wins.
						var mod = reportAnalysis.Custom.SDKModifications.FirstOrDefault(m => m.ClassName.Equals(className, StringComparison.InvariantCultureIgnoreCase));
						if (null == mod)
						{
							// The file's creation time is used unless a matching SDK definition
							// replaces it below.
							mod = new SDKModification()
							{
								ClassName = className,
								ClassType = boType.Equals("bo")
									? SDKClassType.BO
									: boType.Equals("proc")
										? SDKClassType.Process
										: (boType.Equals("rpt")
											? SDKClassType.Report
											: SDKClassType.Simple),
								CreateDate = fi.CreationTime
							};
							#endregion Ignore Duplicate Modifications

							reportAnalysis.Custom.SDKModifications.Add(mod);
							// A null sdkData or SDKDefs simply yields no match. A match also
							// replaces the class name casing and the date, even with null.
							SDKDef SDKRecord = sdkData?.SDKDefs?.FirstOrDefault(s => s.ClassName.Equals(className, StringComparison.InvariantCultureIgnoreCase));
							if (SDKRecord != null)
							{
								mod.InzDef = true;
								mod.Description = SDKRecord.Description;
								mod.CreateDate = SDKRecord.CreateDate;
								mod.ClassName = SDKRecord.ClassName;
							}
							if (Settings.Current.CurrentEnvironment.IsPreE10)
							{
								// The _ds.i and .p siblings are looked up beside the found file,
								// so an .r hit still collects its .p source.
								string dsFile = Path.Combine(fi.DirectoryName, string.Format("{0}_ds.i", className));
								FileAsset dsFileAsset = GenerateFileAsset(dsFile, mod.ClassName, boType, directoryName);
								if (dsFileAsset != null)
								{
									mod.FileAssets.Add(dsFileAsset);
								}

								string bizFile = Path.Combine(fi.DirectoryName, string.Format("{0}.p", className));
								FileAsset bizFileAsset = GenerateFileAsset(bizFile, mod.ClassName, boType, directoryName);
								if (bizFileAsset != null)
								{
									mod.FileAssets.Add(bizFileAsset);
								}
							}
						}
					}
                }
				#endregion
			}
		}

		/// <summary>
		/// Generates the file asset.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="className">Name of the class.</param>
		/// <param name="boType">Type of the bo.</param>
		/// <param name="proPathDirectory">The pro path directory.</param>
		/// <returns>the generated file asset.</returns>
		private FileAsset GenerateFileAsset(string filePath, string className, string boType, string proPathDirectory)
		{
			// A missing file, an XCoded file or a parse failure all return null, and the caller
			// then skips the asset.
			if (File.Exists(filePath))
			{
				try
				{
					ProgressFile pf = new ProgressFile(filePath, proPathDirectory);
					if (pf.XCoded == false)
					{
						// Copied to BackupDataDirectory\SDKSource\type\class\file, overwriting
						// earlier copies, and labelled "type/class" in the Custom category.
						string fileToCopy = Path.Combine(Settings.Current.BackupDataDirectory, "SDKSource", boType, className, Path.GetFileName(filePath));
						Utils.CreateDirectoryFromFileName(fileToCopy);
						File.Copy(filePath, fileToCopy, true);

						return FileAsset.CreateFileAsset(fileToCopy, CloudFolderCategoryType.Custom, string.Format("{0}/{1}", boType, className));
					}
				}
				catch (Exception ex)
				{
					// The error is only logged, so one unreadable file does not stop the analysis.
					LogWarning(string.Format("Failed to parse Progress File \"{0}\" for SDK {1} error: {2}", filePath, className, ex.Message), ex);
				}
			}

			return null;
		}




		/// <summary>
		/// Bos the path.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		private string BOPath(string type)
		{
			// Matching ignores case; BO and SIMPLE share the "bo" folder, and any other type
			// reaches the throw below.
			switch (type.ToUpper())
			{
				case "REPORT": return "rpt";
				case "BO":
				case "SIMPLE": 
					return "bo";
				case "PROCESS": return "proc";
				case "LIB": return "lib";

			}
			throw new Exception(string.Format("Unable to determine BO Path for Type {0}", type));
		}
		#endregion
	}
}
