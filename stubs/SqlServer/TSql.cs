// Part of the SQL Server stand-in: runs T-SQL on the SQLite database, after turning the T-SQL forms
// that this project's own SQL uses into SQLite's: getdate(), convert(varchar(8),x,112), left(x,n),
// + joining strings, delete T without FROM, and int identity(1,1). Nothing else is rewritten.
// Its datetime columns take what SQL Server would convert to a date, and nothing else.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class ResultSet
{
	public List<string> Names = new List<string>();
	public List<string> DeclaredTypes = new List<string>();
	public List<object[]> Rows = new List<object[]>();
}

// An error that SQL Server itself would give, with its number.
class SqlServerError : Exception
{
	public readonly int Number;

	public SqlServerError(int number, string message) : base(message)
	{
		Number = number;
	}
}

class Database
{
	private readonly SqliteConnection connection;

	const string ConversionFailed = "Conversion failed when converting date and/or time from character string.";

	public Database(SqliteConnection connection)
	{
		this.connection = connection;
		connection.CreateFunction<object, object>("to_datetime", ToDateTime);
	}

	// What SQL Server does with a value written to a datetime column: text that it reads as a date
	// (M/d/yyyy as us_english reads it, or ISO yyyy-mm-dd) is stored as that date; other text fails.
	private static object ToDateTime(object value)
	{
		DateTime date;
		if (!(value is string))
			return value;
		if (!DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			throw new Exception(ConversionFailed);
		return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	// Converts the rows of every datetime column, and has a trigger convert what is written to them
	// from now on, so that a value that can't be converted fails its statement and changes nothing.
	public void ConvertDateTimeColumns()
	{
		int recordsAffected;
		foreach (object[] table in Execute("select m.name, group_concat(p.name || ' = to_datetime(' || p.name || ')', ', ') " +
			"from sqlite_master m join pragma_table_info(m.name) p where m.type = 'table' and lower(p.type) = 'datetime' group by m.name",
			new Dictionary<string, object>(), out recordsAffected)[0].Rows)
		{
			string convert = "update " + table[0] + " set " + table[1];
			Execute(convert + ";" +
				"create trigger " + table[0] + "_insert_datetime after insert on " + table[0] + " begin " + convert + " where rowid = new.rowid; end;" +
				"create trigger " + table[0] + "_update_datetime after update on " + table[0] + " begin " + convert + " where rowid = new.rowid; end;",
				new Dictionary<string, object>(), out recordsAffected);
		}
	}

	// Runs the batch; returns its result sets and the count of rows that it changed (-1 for none).
	public List<ResultSet> Execute(string sql, Dictionary<string, object> parameters, out int recordsAffected)
	{
		List<ResultSet> results = new List<ResultSet>();
		lock (this)
		{
			try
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
			catch (SqliteException e) when (e.Message.Contains(ConversionFailed))
			{
				throw new SqlServerError(241, ConversionFailed);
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
