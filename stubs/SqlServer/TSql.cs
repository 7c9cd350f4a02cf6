// Part of the SQL Server stand-in: runs T-SQL on the SQLite database, after turning the T-SQL forms
// that this project's own SQL uses into SQLite's: getdate(), convert(varchar(8),x,112), left(x,n),
// + joining strings, delete T without FROM, and int identity(1,1). Nothing else is rewritten.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class ResultSet
{
	public List<string> Names = new List<string>();
	public List<string> DeclaredTypes = new List<string>();
	public List<object[]> Rows = new List<object[]>();
}

class Database
{
	private readonly SqliteConnection connection;

	public Database(SqliteConnection connection)
	{
		this.connection = connection;
	}

	// Runs the batch; returns its result sets and the count of rows that it changed (-1 for none).
	public List<ResultSet> Execute(string sql, Dictionary<string, object> parameters, out int recordsAffected)
	{
		List<ResultSet> results = new List<ResultSet>();
		lock (this)
		{
			using (SqliteCommand command = new SqliteCommand(ToSqlite(sql), connection))
			{
				foreach (KeyValuePair<string, object> parameter in parameters)
					command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					do
					{
						if (reader.FieldCount == 0)
							continue;
						ResultSet result = new ResultSet();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							result.Names.Add(reader.GetName(i));
							result.DeclaredTypes.Add(reader.GetDataTypeName(i));
						}
						while (reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							reader.GetValues(row);
							result.Rows.Add(row);
						}
						results.Add(result);
					}
					while (reader.NextResult());
					recordsAffected = reader.RecordsAffected;
				}
			}
		}
		return results;
	}

	private static readonly RegexOptions Options = RegexOptions.IgnoreCase;

	// Rewrites the parts of the SQL outside its string literals.
	public static string ToSqlite(string sql)
	{
		string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < parts.Length; i++)
		{
			string part = parts[i];
			if (i % 2 == 0)
			{
				part = Regex.Replace(part, @"\bconvert\s*\(\s*varchar\s*\(\s*8\s*\)\s*,\s*(.+?)\s*,\s*112\s*\)", "strftime('%Y%m%d',$1)", Options);
				part = Regex.Replace(part, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", Options);
				part = Regex.Replace(part, @"\bleft\s*\(\s*([^(),]+?)\s*,\s*(\d+)\s*\)", "substr($1,1,$2)", Options);
				part = Regex.Replace(part, @"\bdelete\s+(?!from\b)", "delete from ", Options);
				part = Regex.Replace(part, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", "integer primary key autoincrement", Options);
				// + beside a string literal joins strings
				if (i > 0)
					part = Regex.Replace(part, @"^\s*\+", " ||");
				if (i < parts.Length - 1)
					part = Regex.Replace(part, @"\+\s*$", "|| ");
			}
			result.Append(part);
		}
		return result.ToString();
	}
}
