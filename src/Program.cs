using System;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser
{
	/// <summary>
	/// Starts the analyser: loads the settings, runs the SDK probe and writes the report as XML to
	/// standard output.
	/// </summary>
	public static class Program
	{
		/// <param name="args">The settings file; Settings.xml in the working folder when none is given.</param>
		/// <returns>0, or 1 when the probe fails.</returns>
		public static int Main(string[] args)
		{
			Settings.Current = Settings.Load(args.Length > 0 ? args[0] : "Settings.xml");
			var reportAnalysis = new ReportAnalysis();
			var probe = new SDKProbe();
			try
			{
				probe.Run(reportAnalysis);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("{0}: {1}", probe.ProbeName, ex.Message);
				return 1;
			}
			new XmlSerializer(typeof(ReportAnalysis)).Serialize(Console.Out, reportAnalysis);
			Console.Out.WriteLine();
			return 0;
		}
	}
}
