// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1:1433, speaks the part of
// TDS 7.4 that the sites' SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches and
// sp_executesql RPC calls) and hands each statement on to one SQLite database, after turning the
// T-SQL forms of this project's own SQL into SQLite's, and taking in its datetime columns only what
// SQL Server would convert to a date (see TSql.cs).
// Usage: SqlServer schema.sql [schema.sql ...]   (the scripts are run at start)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
	static void Main(string[] args)
	{
		SqliteConnection db = new SqliteConnection("Data Source=:memory:");
		db.Open();
		Database database = new Database(db);
		foreach (string script in args)
			database.Execute(File.ReadAllText(script), new Dictionary<string, object>(), out _);
		database.ConvertDateTimeColumns();
		TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
		listener.Start();
		Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => new TdsSession(client, database).Run()) { IsBackground = true }.Start();
		}
	}
}
