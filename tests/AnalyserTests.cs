/*
 * Builds a throwaway installation under the temp folder, runs Program.Main against it and checks
 * what comes back. Each installation gets plain-text files, a SQLite-backed database seeded from
 * zBODef.sql plus any extra SQL, and a Settings.xml that names SqlServerStandIn as the connection
 * type. Start swaps the console writers and parses the XML written to standard output back into a
 * ReportAnalysis. Settings.Current and the console are static, so every test changes state that
 * the others share.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe;
using Brironix.ERPAnalyser.Schema;
using Brironix.ERPAnalyser.Stubs;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
	/// <summary>
	/// Runs the analyser on installations made in a temporary folder, over the SQL Server stand-in.
	/// The tests share Settings.Current and the console, so they stay in one class and run one by one.
	/// </summary>
	public class AnalyserTests
	{
		/// <summary>
		/// {0} becomes the installation root when MakeInstallation formats the whole settings text.
		/// Callers must replace PreE10's {1} themselves first, because string.Format with a single
		/// argument throws on {1}.
		/// </summary>
		const string E10 = "<IsE10>true</IsE10><AssemblyFileSystem><string>{0}/Assemblies</string></AssemblyFileSystem><ExternalsStorage><string>{0}/Externals</string></ExternalsStorage>";
		const string PreE10 = "<IsPreE10>true</IsPreE10><DBLevel>{1}</DBLevel><ProPath>{0}/pro,{0}/bpm</ProPath>";

		/// <summary>
		/// Makes an installation: the stand-in database from zBODef.sql and the extra SQL, the files
		/// (each holding plain source) and Settings.xml for the environment.
		/// </summary>
		static string MakeInstallation(string environment, string extraSql, params string[] files)
		{
			// A new GUID-named folder keeps each run's files and database apart from the others.
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			foreach (var file in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
				// The text "source" has no control bytes, so ProgressFile reads these files as not
				// XCoded unless a test overwrites them.
				File.WriteAllText(Path.Combine(root, file), "source");
			}
			// The Scripts folder is created up front because tests write BONames.txt into it
			// before the run.
			Directory.CreateDirectory(Path.Combine(root, "Scripts"));
			// Open also attaches this same file as Ice, so Ice-qualified names in the seed SQL
			// resolve to it. zBODef.sql is read relative to the working folder.
			using (var connection = new SqlServerStandIn { ConnectionString = string.Format("Data Source={0}/erp.db", root) })
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = File.ReadAllText("zBODef.sql") + extraSql;
				command.ExecuteNonQuery();
			}
			// The environment fragment is joined in before string.Format runs, so its {0}
			// placeholders also become root. SQLConnectionType makes Utils.CreateConnection build
			// a SqlServerStandIn from the Stubs assembly.
			File.WriteAllText(Path.Combine(root, "Settings.xml"), string.Format("<Settings><BackupScriptsDirectory>{0}/Scripts</BackupScriptsDirectory><BackupDataDirectory>{0}/Data</BackupDataDirectory><CurrentEnvironment>"
				+ environment + "<SQLDefaultConnectionString>Data Source={0}/erp.db</SQLDefaultConnectionString><SQLConnectionType>Brironix.ERPAnalyser.Stubs.SqlServerStandIn, Stubs</SQLConnectionType></CurrentEnvironment></Settings>", root));
			return root;
		}

		static int Start(string root, out ReportAnalysis report, out string error)
		{
			// The finally block restores the real writers even when Main throws. It also sets both
			// out values, so report is null whenever standard output stayed empty, as it does when
			// Main returns 1.
			TextWriter output = Console.Out, errorOutput = Console.Error;
			var stdout = new StringWriter();
			var stderr = new StringWriter();
			Console.SetOut(stdout);
			Console.SetError(stderr);
			try
			{
				return Program.Main(new[] { Path.Combine(root, "Settings.xml") });
			}
			finally
			{
				Console.SetOut(output);
				Console.SetError(errorOutput);
				error = stderr.ToString();
				report = stdout.ToString() == "" ? null : (ReportAnalysis)new XmlSerializer(typeof(ReportAnalysis)).Deserialize(new StringReader(stdout.ToString()));
			}
		}

		[Fact]
		public void E10StartReportsCustomAssembliesOnce()
		{
			string root = MakeInstallation(E10, "",
				"Assemblies/Erp.BO.Customer.dll", "Assemblies/Erp.Rpt.OrderAck.dll", "Assemblies/Erp.BO.FSASyncWb.dll",
				"Assemblies/Erp.Internal.BO.UDHidden.dll", "Assemblies/Erp.BO.udwidget.dll", "Externals/Erp.BO.UDWidget.dll",
				"Assemblies/Erp.Rpt.UDReport.dll", "Externals/Erp.Proc.UDProcess.dll");

			ReportAnalysis report;
			string error;
			Assert.Equal(0, Start(root, out report, out error));

			// After sorting by name, index 0 is UDProcess and index 2 is UDWidget. UDWidget
			// appears in both folders with different casing, yet it is expected only once.
			var mods = report.Custom.SDKModifications.OrderBy(m => m.ClassName).ToList();
			Assert.Equal(new[] { "UDProcess Process", "UDReport Report", "UDWidget BO" }, mods.Select(m => m.ClassName + " " + m.ClassType));
			Assert.False(mods[0].InzDef);
			Assert.True(mods[2].InzDef);
			Assert.Equal("Widget maintenance", mods[2].Description);
			Assert.Equal(new DateTime(2021, 6, 15, 10, 30, 0), mods[2].CreateDate);
		}

		[Theory]
		[InlineData(80000, "pro/bo/UDWidget.p", "pro/bo/UDWidget_ds.i", "pro/rpt/UDReport.r", "pro/proc/UDProcess.p", "pro/bo/Customer.p",
			"pro/Upgrade904/bo/UDOld.p", "pro/other/UDOther.p", "bpm/bo/UDBpm.p")]
		[InlineData(90000, "pro/bo/UDWidget/UDWidget.p", "pro/bo/UDWidget/UDWidget_ds.i", "pro/rpt/UDReport/UDReport.r", "pro/proc/UDProcess/UDProcess.p", "pro/bo/Customer/Customer.p",
			"pro/Upgrade904/bo/UDOld/UDOld.p", "pro/other/UDOther/UDOther.p", "bpm/bo/UDBpm/UDBpm.p", "pro/bo/UDWidget/Helper.p")]
		public void PreE10StartReportsCustomSourceWithCopies(int dbLevel, params string[] files)
		{
			string root = MakeInstallation(PreE10.Replace("{1}", dbLevel.ToString()), "", files);
			File.WriteAllLines(Path.Combine(root, "Scripts/BONames.txt"), new[] { "Customer", "SalesOrder" });
			// files[3] is the process source in both rows. Bytes 0x11 and 0x02 fall below 0x20,
			// which marks the file XCoded, and UDProcess is then expected to have no file assets.
			File.WriteAllBytes(Path.Combine(root, files[3]), new byte[] { 0x11, 0x80, 0x02 });

			ReportAnalysis report;
			string error;
			Assert.Equal(0, Start(root, out report, out error));

			var mods = report.Custom.SDKModifications.OrderBy(m => m.ClassName).ToList();
			Assert.Equal(new[] { "UDProcess Process", "UDReport Report", "UDWidget BO" }, mods.Select(m => m.ClassName + " " + m.ClassType));
			Assert.Empty(mods[0].FileAssets);
			string copies = Path.Combine(root, "Data/SDKSource/bo/UDWidget");
			// Copies are expected under Data/SDKSource/<cloud folder>, with _ds.i listed first.
			// Helper.p is not among them, so the folder must hold exactly two files.
			Assert.Equal(new[] { Path.Combine(copies, "UDWidget_ds.i"), Path.Combine(copies, "UDWidget.p") }, mods[2].FileAssets.Select(a => a.FilePath));
			Assert.All(mods[2].FileAssets, a => Assert.Equal("bo/UDWidget", a.CloudFolder));
			Assert.Equal(2, Directory.GetFiles(copies).Length);
			Assert.False(Directory.Exists(Path.Combine(root, "Data/SDKSource/proc")));
		}

		[Fact]
		public void ProbeScriptSplitsDefinitionsAndSavesThem()
		{
			string root = MakeInstallation(E10, "");
			// RunProbeScript reads Settings.Current, and Main is not called here, so the settings
			// must be loaded directly.
			Settings.Current = Settings.Load(Path.Combine(root, "Settings.xml"));

			SDKData data = Utils.RunProbeScript<SDKData>("SDK");

			Assert.Equal(new[] { "UDWidget", "UDReport" }, data.SDKDefs.Select(d => d.ClassName));
			Assert.Equal(new[] { "Customer", "SalesOrder", "OrderAck", "MrpExp", "FSASyncWb", "Import" }, data.SystemDefs.Select(d => d.ClassName));
			XElement saved = XDocument.Load(Path.Combine(root, "Scripts/SDK.xml")).Root;
			Assert.Equal("SDKData", saved.Name.LocalName);
			Assert.Equal(2, saved.Elements("t-SDKDef").Count());
			Assert.Equal(6, saved.Elements("t-SystemDef").Count());
		}

		[Theory]
		[InlineData(false, "", "BO Names Cache not found")]
		[InlineData(true, "INSERT INTO zBODef (ClassName, ClassType, SystemFlag, SysRowID) VALUES ('UDDash', 'Dashboard', 1, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a00ff');", "Unable to determine BO Path for Type Dashboard")]
		public void PreE10StartStopsWithTheProbeError(bool withBONames, string extraSql, string message)
		{
			string root = MakeInstallation(PreE10.Replace("{1}", "90000"), extraSql);
			if (withBONames)
			{
				File.WriteAllLines(Path.Combine(root, "Scripts/BONames.txt"), new[] { "Customer" });
			}

			ReportAnalysis report;
			string error;
			// Main's catch prints the probe name, then the exception message, then returns 1
			// before anything is serialised.
			Assert.Equal(1, Start(root, out report, out error));
			Assert.Null(report);
			Assert.Contains("Software Development Kit (SDK): " + message, error);
		}
	}
}
