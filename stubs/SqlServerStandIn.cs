// Stand-in for SQL Server: no SQL Server runs here, so this connection hands its work on to a SQLite
// file through Mono.Data.Sqlite. It is not a T-SQL engine; it turns T-SQL's string concatenation
// into SQLite's and passes the rest of each statement on as it is.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Brironix.ERPAnalyser.Stubs
{
	/// <summary>
	/// A connection whose connection string is "Data Source=&lt;SQLite file&gt;"; the file also
	/// serves as the schema Ice.
	/// </summary>
	public class SqlServerStandIn : DbConnection
	{
		readonly SqliteConnection _inner = new SqliteConnection();

		public override string ConnectionString { get { return _inner.ConnectionString; } set { _inner.ConnectionString = value; } }
		public override string Database { get { return _inner.Database; } }
		public override string DataSource { get { return _inner.DataSource; } }
		public override string ServerVersion { get { return _inner.ServerVersion; } }
		public override ConnectionState State { get { return _inner.State; } }

		public override void Open()
		{
			_inner.Open();
			using (var command = _inner.CreateCommand())
			{
				command.CommandText = "ATTACH DATABASE @file AS Ice";
				command.Parameters.AddWithValue("@file", new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"]);
				command.ExecuteNonQuery();
			}
		}

		public override void Close()
		{
			_inner.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			_inner.ChangeDatabase(databaseName);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return _inner.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new StandInCommand { Inner = _inner.CreateCommand(), Connection = this };
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// A command that turns " + " into " || " before SQLite runs it.
	/// </summary>
	class StandInCommand : DbCommand
	{
		public SqliteCommand Inner;

		public override string CommandText { get; set; }
		public override int CommandTimeout { get { return Inner.CommandTimeout; } set { Inner.CommandTimeout = value; } }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection { get; set; }
		protected override DbParameterCollection DbParameterCollection { get { return Inner.Parameters; } }
		protected override DbTransaction DbTransaction { get { return Inner.Transaction; } set { Inner.Transaction = (SqliteTransaction)value; } }

		public override void Cancel()
		{
			Inner.Cancel();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return Inner.CreateParameter();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return Translated().ExecuteReader(behavior);
		}

		public override int ExecuteNonQuery()
		{
			return Translated().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return Translated().ExecuteScalar();
		}

		SqliteCommand Translated()
		{
			Inner.CommandText = CommandText.Replace(" + ", " || ");
			return Inner;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
