using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Mono.Data.Sqlite;

namespace TransLib.Tests
{
	/// <summary>
	/// Lays a database down from a script in src/Schema, and reads it back, with SQLite directly.
	/// </summary>
	static class Db
	{
		public static string Lay(string schema, string rows)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "src/Schema")))
				dir = Path.GetDirectoryName(dir);
			string file = Path.GetTempFileName();
			Exec(file, File.ReadAllText(Path.Combine(dir, "src/Schema/" + schema + ".sql")) + rows);
			return file;
		}

		public static void Exec(string file, string sql)
		{
			using (SqliteConnection c = new SqliteConnection("Data Source=" + file))
			{
				c.Open();
				using (SqliteCommand cmd = new SqliteCommand(sql, c))
					cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The first column of the result, its values joined with ",".
		/// </summary>
		public static string Values(string file, string sql)
		{
			DataRow[] rows = Query(file, sql).Select();
			return string.Join(",", Array.ConvertAll(rows, r => r[0].ToString()));
		}

		[DllImport("libc")]
		static extern int readlink(string path, byte[] buffer, int size);

		/// <summary>
		/// How many of this process's open files are the given file (read from Linux's /proc).
		/// </summary>
		public static int OpenHandles(string file)
		{
			int count = 0;
			byte[] buffer = new byte[4096];
			foreach (string fd in Directory.GetFileSystemEntries("/proc/self/fd"))
			{
				int length = readlink(fd, buffer, buffer.Length);
				if (length > 0 && Encoding.UTF8.GetString(buffer, 0, length) == file)
					count++;
			}
			return count;
		}

		public static DataTable Query(string file, string sql)
		{
			using (SqliteConnection c = new SqliteConnection("Data Source=" + file))
			using (SqliteDataAdapter a = new SqliteDataAdapter(sql, c))
			{
				DataTable t = new DataTable();
				a.Fill(t);
				return t;
			}
		}
	}
}
