// Stand-in for the OLE DB providers the library opens: Microsoft.Jet.OLEDB.4.0 for the project's
// and the other tool's Access files, and SQL Server's provider for the tender database. Those
// providers exist on Windows only and Mono has no OLE DB, so these System.Data.OleDb classes hand
// the work to SQLite through Mono.Data.Sqlite: the "Data Source" of the connection string names
// the SQLite file that stands for the database, the other keys are ignored. Only the members the
// library calls are here. What the real servers give and SQLite does not is given here: integer
// results come back as Int32, and a SQL Server name [catalog].[schema].[table] is read as [table].
// The databases are laid down from the scripts in src/Schema.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection : IDisposable
	{
		private string _ConnectionString;
		internal SqliteConnection Inner;

		public OleDbConnection(string connectionString)
		{
			_ConnectionString = connectionString;
		}

		public string ConnectionString
		{
			get { return _ConnectionString; }
			set { _ConnectionString = value; }
		}

		public ConnectionState State
		{
			get { return Inner == null ? ConnectionState.Closed : Inner.State; }
		}

		public void Open()
		{
			if (Inner != null)
				throw new InvalidOperationException("The connection is already open.");
			string file = null;
			foreach (string part in (_ConnectionString ?? "").Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && string.Compare(part.Substring(0, eq).Trim(), "Data Source", true) == 0)
					file = part.Substring(eq + 1).Trim();
			}
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
				throw new FileNotFoundException("Could not find file '" + file + "'.", file);
			SqliteConnection c = new SqliteConnection("Data Source=" + file + ";Version=3");
			c.DefaultTimeout = 30;
			c.Open();
			Inner = c;
		}

		public void Close()
		{
			if (Inner != null)
				Inner.Dispose();
			Inner = null;
		}

		public void Dispose()
		{
			Close();
			_ConnectionString = "";
		}
	}

	public class OleDbParameterCollection
	{
		internal List<object> Values = new List<object>();

		/// <summary>
		/// Parameters are bound to the "?" placeholders in the order they are added; names are ignored.
		/// </summary>
		public void AddWithValue(string parameterName, object value)
		{
			Values.Add(value ?? DBNull.Value);
		}

		public void Clear()
		{
			Values.Clear();
		}
	}

	public class OleDbCommand : IDisposable
	{
		private OleDbParameterCollection _Parameters = new OleDbParameterCollection();

		public OleDbCommand() : this("", null)
		{
		}

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
		}

		public string CommandText { get; set; }
		public OleDbConnection Connection { get; set; }
		public OleDbParameterCollection Parameters { get { return _Parameters; } }

		internal SqliteCommand Create()
		{
			if (Connection == null || Connection.State != ConnectionState.Open)
				throw new InvalidOperationException("The command needs an open connection.");
			string sql = Regex.Replace(CommandText, @"\[[^\]]*\]\s*\.\s*\[[^\]]*\]\s*\.\s*(\[[^\]]*\])", "$1");
			SqliteCommand c = new SqliteCommand(sql, Connection.Inner);
			foreach (object v in _Parameters.Values)
			{
				SqliteParameter p = new SqliteParameter();
				p.Value = v;
				c.Parameters.Add(p);
			}
			return c;
		}

		// Jet and SQL Server give Int32 where SQLite gives Int64 (max(), count(*), literals).
		internal static object ToOle(object value)
		{
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
				return (int)(long)value;
			return value;
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand c = Create())
				return ToOle(c.ExecuteScalar());
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand c = Create())
				return c.ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand c = Create();
			return new OleDbDataReader(c, c.ExecuteReader());
		}

		public void Dispose()
		{
		}
	}

	public class OleDbDataReader
	{
		private SqliteCommand _Command;
		private SqliteDataReader _Reader;

		internal OleDbDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			_Command = command;
			_Reader = reader;
		}

		public bool Read()
		{
			return _Reader.Read();
		}

		public object this[int i]
		{
			get { return OleDbCommand.ToOle(_Reader.GetValue(i)); }
		}

		public void Close()
		{
			_Reader.Dispose();
			_Command.Dispose();
		}
	}

	public class OleDbDataAdapter : IDisposable
	{
		internal bool HasBuilder;

		public OleDbDataAdapter()
		{
		}

		public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
			: this(new OleDbCommand(selectCommandText, connection))
		{
		}

		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		public OleDbCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet)
		{
			return Fill(dataSet, "Table");
		}

		/// <summary>
		/// Adds the result's rows (accepted) to the named table, adding the columns it lacks.
		/// </summary>
		public int Fill(DataSet dataSet, string srcTable)
		{
			bool opened = OpenIfClosed();
			try
			{
				DataTable t = dataSet.Tables.Contains(srcTable) ? dataSet.Tables[srcTable] : dataSet.Tables.Add(srcTable);
				int count = 0;
				using (SqliteCommand c = SelectCommand.Create())
				using (SqliteDataReader r = c.ExecuteReader())
				{
					for (int i = 0; i < r.FieldCount; i++)
					{
						if (!t.Columns.Contains(r.GetName(i)))
						{
							Type type = r.GetFieldType(i);
							t.Columns.Add(r.GetName(i), type == typeof(long) ? typeof(int) : type);
						}
					}
					while (r.Read())
					{
						DataRow row = t.NewRow();
						for (int i = 0; i < r.FieldCount; i++)
							row[r.GetName(i)] = OleDbCommand.ToOle(r.GetValue(i));
						t.Rows.Add(row);
						row.AcceptChanges();
						count++;
					}
				}
				return count;
			}
			finally
			{
				if (opened)
					SelectCommand.Connection.Close();
			}
		}

		public int Update(DataSet dataSet)
		{
			return Update(dataSet, "Table");
		}

		public int Update(DataSet dataSet, string srcTable)
		{
			return Update(dataSet.Tables[srcTable]);
		}

		/// <summary>
		/// Writes the table's changes; the insert, update and delete commands come from the
		/// command builder given to this adapter.
		/// </summary>
		public int Update(DataTable dataTable)
		{
			bool opened = OpenIfClosed();
			try
			{
				using (SqliteCommand c = SelectCommand.Create())
				using (SqliteDataAdapter a = new SqliteDataAdapter(c))
				{
					SqliteCommandBuilder b = HasBuilder ? new SqliteCommandBuilder(a) : null;
					try
					{
						return a.Update(dataTable);
					}
					finally
					{
						if (b != null)
							b.Dispose();
					}
				}
			}
			finally
			{
				if (opened)
					SelectCommand.Connection.Close();
			}
		}

		private bool OpenIfClosed()
		{
			if (SelectCommand.Connection.State == ConnectionState.Open)
				return false;
			SelectCommand.Connection.Open();
			return true;
		}

		public void Dispose()
		{
		}
	}

	public class OleDbCommandBuilder : IDisposable
	{
		public OleDbCommandBuilder(OleDbDataAdapter adapter)
		{
			adapter.HasBuilder = true;
		}

		public void Dispose()
		{
		}
	}
}
