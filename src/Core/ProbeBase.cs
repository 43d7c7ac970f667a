using System;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
	/// <summary>
	/// Base of every probe: runs the probe's own analysis into a report.
	/// </summary>
	public abstract class ProbeBase
	{
		/// <summary>
		/// Gets the name of the probe.
		/// </summary>
		public abstract string ProbeName { get; }

		/// <summary>
		/// Runs the probe, adding what it finds to the report analysis.
		/// </summary>
		/// <param name="reportAnalysis">The report analysis.</param>
		public void Run(ReportAnalysis reportAnalysis)
		{
			RunInternal(reportAnalysis);
		}

		/// <summary>
		/// Runs the internal.
		/// </summary>
		/// <param name="reportAnalysis">The report analysis.</param>
		protected abstract void RunInternal(ReportAnalysis reportAnalysis);

		/// <summary>
		/// Writes a warning to standard error.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="ex">The exception behind the warning.</param>
		protected void LogWarning(string message, Exception ex)
		{
			Console.Error.WriteLine("Warning: {0}", message);
		}
	}
}
