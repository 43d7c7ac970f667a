using System;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Brironix.ERPAnalyser.Core
{
	/// <summary>
	/// Helpers shared by the probes.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Runs the probe script registered under the name, saves its result as &lt;name&gt;.xml in the
		/// backup scripts directory and returns it.
		/// </summary>
		/// <typeparam name="T">The type of the script's result.</typeparam>
		/// <param name="name">The name of the script.</param>
		/// <returns>the script's result.</returns>
		public static T RunProbeScript<T>(string name)
		{
			Type scriptType = typeof(Utils).Assembly.GetTypes().First(t => t.GetCustomAttributes(typeof(ProbeScriptAttribute), false).Cast<ProbeScriptAttribute>().Any(a => a.Name == name));
			var script = (ProbeScript<T>)Activator.CreateInstance(scriptType);
			T result;
			using (var connection = CreateConnection(Settings.Current.CurrentEnvironment.SQLDefaultConnectionString))
			using (var db = new DataContext(connection))
			{
				script.Db = db;
				result = script.Run();
			}

			string fileName = Path.Combine(Settings.Current.BackupScriptsDirectory, string.Format("{0}.xml", name));
			CreateDirectoryFromFileName(fileName);
			using (var stream = File.Create(fileName))
			{
				new XmlSerializer(typeof(T)).Serialize(stream, result);
			}
			return result;
		}

		/// <summary>
		/// Runs the query and returns its rows.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="sqlStatement">The SQL statement.</param>
		/// <param name="timeout">The timeout in seconds; a negative one keeps the provider's default.</param>
		/// <returns>the rows of the query.</returns>
		public static DataTable ExecuteSQLQueryIntoTable(string connectionString, string sqlStatement, int timeout)
		{
			using (var connection = CreateConnection(connectionString))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sqlStatement;
				if (timeout >= 0)
				{
					command.CommandTimeout = timeout;
				}
				connection.Open();
				var table = new DataTable();
				using (var reader = command.ExecuteReader())
				{
					table.Load(reader);
				}
				return table;
			}
		}

		/// <summary>
		/// Creates the folder that will hold the file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public static void CreateDirectoryFromFileName(string fileName)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
		}

		/// <summary>
		/// Creates a connection of the environment's SQLConnectionType, a SqlConnection when it is empty.
		/// </summary>
		static DbConnection CreateConnection(string connectionString)
		{
			string typeName = Settings.Current.CurrentEnvironment.SQLConnectionType;
			var connection = (DbConnection)Activator.CreateInstance(string.IsNullOrEmpty(typeName) ? typeof(SqlConnection) : Type.GetType(typeName, true));
			connection.ConnectionString = connectionString;
			return connection;
		}
	}
}
