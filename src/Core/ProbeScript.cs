using System;
using System.Data.Linq;

namespace Brironix.ERPAnalyser.Core
{
	/// <summary>
	/// Names a probe script, so that Utils.RunProbeScript can find it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ProbeScriptAttribute : Attribute
	{
		public ProbeScriptAttribute(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Gets the name of the script.
		/// </summary>
		public string Name { get; private set; }
	}

	/// <summary>
	/// A script that reads the ERP database through LINQ to SQL.
	/// </summary>
	/// <typeparam name="T">The type of the script's result.</typeparam>
	public abstract class ProbeScript<T>
	{
		/// <summary>
		/// Gets or sets the data context over the ERP database.
		/// </summary>
		public DataContext Db { get; set; }

		/// <summary>
		/// Runs the script.
		/// </summary>
		/// <returns>the script's result.</returns>
		public abstract T Run();
	}
}
