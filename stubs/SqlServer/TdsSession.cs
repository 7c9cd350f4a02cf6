// Part of the SQL Server stand-in: one client connection, speaking TDS 7.4 over plain TCP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Serves one client connection: Run reads each TDS message and answers it with a token stream
/// built by Writer, running the SQL through the Database that all sessions share. Unlike SQL
/// Server, it checks no login, accepts RPC calls only to sp_executesql, and reports every error
/// except a failed date conversion under number 50000.
/// </summary>
class TdsSession
{
	const int PacketSize = 4096;
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };	// Latin1_General_CI_AS
	static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

	private readonly TcpClient client;
	private readonly Stream stream;
	private readonly Database database;

	public TdsSession(TcpClient client, Database database)
	{
		this.client = client;
		this.stream = client.GetStream();
		this.database = database;
	}

	public void Run()
	{
		try
		{
			byte type;
			byte[] message;
			while ((message = ReadMessage(out type)) != null)
			{
				switch (type)
				{
					case 0x12: Send(PreLoginResponse()); break;
					// The LOGIN7 message is never read, so any user name and password are
					// accepted, where SQL Server would check them and could refuse the login.
					case 0x10: Send(LoginResponse()); break;
					case 0x01: Send(Batch(message)); break;
					case 0x03: Send(Rpc(message)); break;
					case 0x06: Send(Done(0xFD, 0x20, -1)); break;	// attention: acknowledged
					default: Send(Concat(Error("Unsupported TDS message type " + type), Done(0xFD, 0x02, -1))); break;
				}
			}
		}
		catch (IOException)
		{
		}
		finally
		{
			client.Close();
		}
	}

	// Reads packets up to the end of one message; null when the client has gone.
	private byte[] ReadMessage(out byte type)
	{
		MemoryStream message = new MemoryStream();
		type = 0;
		byte[] header = new byte[8];
		while (true)
		{
			if (!ReadFully(header))
				return null;
			type = header[0];
			byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
			if (!ReadFully(body))
				return null;
			message.Write(body, 0, body.Length);
			if ((header[1] & 0x01) != 0)
				return message.ToArray();
		}
	}

	private bool ReadFully(byte[] buffer)
	{
		int read = 0;
		while (read < buffer.Length)
		{
			int n = stream.Read(buffer, read, buffer.Length - read);
			if (n <= 0)
				return false;
			read += n;
		}
		return true;
	}

	// Sends a tabular result, split into packets.
	private void Send(byte[] data)
	{
		int offset = 0;
		byte packetId = 1;
		do
		{
			int length = Math.Min(PacketSize - 8, data.Length - offset);
			bool last = offset + length == data.Length;
			byte[] packet = new byte[length + 8];
			packet[0] = 0x04;
			packet[1] = (byte)(last ? 0x01 : 0x00);
			packet[2] = (byte)(packet.Length >> 8);
			packet[3] = (byte)packet.Length;
			packet[6] = packetId++;
			Array.Copy(data, offset, packet, 8, length);
			stream.Write(packet, 0, packet.Length);
			offset += length;
		}
		while (offset < data.Length);
	}

	private static byte[] PreLoginResponse()
	{
		// options: VERSION (6 bytes), ENCRYPTION = not supported, MARS off; then the terminator
		return new byte[] {
			0x00, 0x00, 0x10, 0x00, 0x06,
			0x01, 0x00, 0x16, 0x00, 0x01,
			0x04, 0x00, 0x17, 0x00, 0x01,
			0xFF,
			0x10, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x02,
			0x00 };
	}

	private static byte[] LoginResponse()
	{
		Writer w = new Writer();
		// The session always reports master, whatever database the login asked for, where SQL
		// Server would switch to the database the login names.
		w.EnvChange(1, "master", "master");
		w.Byte(0xE3);
		w.UShort(8);
		w.Byte(7);
		w.Byte(5);
		w.Bytes(Collation);
		w.Byte(0);
		// The packet size the client asks for is not read and 4096 is always announced, where SQL
		// Server would use the size that the client requested.
		w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
		// LOGINACK: SQL interface, TDS 7.4, program name and version
		string program = "SQL Server stand-in";
		w.Byte(0xAD);
		w.UShort(1 + 4 + 1 + program.Length * 2 + 4);
		w.Byte(1);
		w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
		w.BVarChar(program);
		w.Bytes(new byte[] { 16, 0, 0, 0 });
		w.Bytes(Done(0xFD, 0, -1));
		return w.ToArray();
	}

	private byte[] Batch(byte[] message)
	{
		int start = BitConverter.ToInt32(message, 0);	// ALL_HEADERS
		string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
		return Execute(sql, new Dictionary<string, object>(), false);
	}

	// An RPC call of sp_executesql: the statement, its parameter list, then the parameters.
	private byte[] Rpc(byte[] message)
	{
		Reader r = new Reader(message, BitConverter.ToInt32(message, 0));
		int nameLength = r.UShort();
		string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Chars(nameLength);
		r.UShort();	// option flags
		if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
			return Concat(Error("Only sp_executesql is supported"), Done(0xFE, 0x02, -1));
		List<object> values = new List<object>();
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		try
		{
			while (!r.End)
			{
				string name = r.Chars(r.Byte());
				r.Byte();	// status flags
				object value = r.Value();
				if (values.Count >= 2)
					parameters[name] = value;
				values.Add(value);
			}
		}
		catch (Exception e)
		{
			return Concat(Error(e.Message), Done(0xFE, 0x02, -1));
		}
		return Execute((string)values[0], parameters, true);
	}

	private byte[] Execute(string sql, Dictionary<string, object> parameters, bool inProcedure)
	{
		Writer w = new Writer();
		byte done = inProcedure ? (byte)0xFF : (byte)0xFD;
		try
		{
			int recordsAffected;
			List<ResultSet> results = database.Execute(sql, parameters, out recordsAffected);
			foreach (ResultSet result in results)
			{
				WriteResult(w, result);
				w.Bytes(Done(done, 0x10 | 0x01, result.Rows.Count, 0xC1));
			}
			w.Bytes(Done(done, recordsAffected >= 0 ? 0x10 : 0, recordsAffected, 0xC5));
		}
		catch (Exception e)
		{
			// Every error except the date conversion failure carries number 50000, where SQL
			// Server gives each kind of error its own number.
			w.Bytes(Error(e.Message, e is SqlServerError ? ((SqlServerError)e).Number : 50000));
			w.Bytes(Done(done, 0x02, -1));
		}
		if (inProcedure)
		{
			w.Byte(0x79);	// RETURNSTATUS
			w.Int(0);
			w.Bytes(Done(0xFE, 0, -1));
		}
		return w.ToArray();
	}

	// The TDS type of a column: from its declared type, else from its values.
	private static char ColumnType(ResultSet result, int column)
	{
		string declared = result.DeclaredTypes[column].ToLowerInvariant();
		int paren = declared.IndexOf('(');
		if (paren >= 0)
			declared = declared.Substring(0, paren).Trim();
		switch (declared)
		{
			case "bit": return 'b';
			case "tinyint": return '1';
			case "smallint": return '2';
			case "bigint": return '8';
			case "money": case "smallmoney": return 'm';
			case "float": case "real": case "decimal": case "numeric": return 'f';
			case "datetime": case "smalldatetime": case "date": return 'd';
		}
		bool integer = false, text = false;
		foreach (object[] row in result.Rows)
		{
			object value = row[column];
			if (value is long)
			{
				integer = true;
				if ((long)value > int.MaxValue || (long)value < int.MinValue)
					return '8';
			}
			else if (value is double)
				return 'f';
			else if (!(value is DBNull))
				text = true;
		}
		if (!text && (integer || declared == "int" || declared == "integer"))
			return '4';
		return 's';
	}

	private static void WriteResult(Writer w, ResultSet result)
	{
		int count = result.Names.Count;
		char[] types = new char[count];
		bool[] plp = new bool[count];
		w.Byte(0x81);	// COLMETADATA
		w.UShort(count);
		for (int i = 0; i < count; i++)
		{
			types[i] = ColumnType(result, i);
			w.Int(0);	// user type
			w.UShort(0x0001 | 0x0008);	// nullable, updatable unknown
			switch (types[i])
			{
				case 'b': w.Byte(0x68); w.Byte(1); break;
				case '1': w.Byte(0x26); w.Byte(1); break;
				case '2': w.Byte(0x26); w.Byte(2); break;
				case '4': w.Byte(0x26); w.Byte(4); break;
				case '8': w.Byte(0x26); w.Byte(8); break;
				case 'm': w.Byte(0x6E); w.Byte(8); break;
				case 'f': w.Byte(0x6D); w.Byte(8); break;
				case 'd': w.Byte(0x6F); w.Byte(8); break;
				default:
					foreach (object[] row in result.Rows)
						plp[i] |= Convert.ToString(row[i], CultureInfo.InvariantCulture).Length > 4000;
					w.Byte(0xE7);
					w.UShort(plp[i] ? 0xFFFF : 8000);
					w.Bytes(Collation);
					break;
			}
			w.BVarChar(result.Names[i]);
		}
		foreach (object[] row in result.Rows)
		{
			w.Byte(0xD1);	// ROW
			for (int i = 0; i < count; i++)
				WriteValue(w, types[i], plp[i], row[i]);
		}
	}

	private static void WriteValue(Writer w, char type, bool plp, object value)
	{
		if (value is DBNull)
		{
			if (type != 's')
				w.Byte(0);
			else if (plp)
				w.Long(-1);
			else
				w.UShort(0xFFFF);
			return;
		}
		CultureInfo invariant = CultureInfo.InvariantCulture;
		switch (type)
		{
			case 'b': w.Byte(1); w.Byte(Convert.ToInt64(value, invariant) != 0 ? (byte)1 : (byte)0); break;
			case '1': w.Byte(1); w.Byte((byte)Convert.ToInt64(value, invariant)); break;
			case '2': w.Byte(2); w.UShort((ushort)Convert.ToInt16(value, invariant)); break;
			case '4': w.Byte(4); w.Int(Convert.ToInt32(value, invariant)); break;
			case '8': w.Byte(8); w.Long(Convert.ToInt64(value, invariant)); break;
			case 'f': w.Byte(8); w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, invariant))); break;
			case 'm':
				long money = (long)Math.Round(Convert.ToDecimal(value, invariant) * 10000);
				w.Byte(8);
				w.Int((int)(money >> 32));
				w.Int((int)money);
				break;
			case 'd':
				DateTime date = DateTime.Parse(Convert.ToString(value, invariant), invariant);
				w.Byte(8);
				w.Int((date.Date - BaseDate).Days);
				w.Int((int)Math.Min(Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3), 25919999));
				break;
			default:
				byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
				if (plp)
				{
					w.Long(text.Length);
					if (text.Length > 0)
					{
						w.Int(text.Length);
						w.Bytes(text);
					}
					w.Int(0);
				}
				else
				{
					w.UShort(text.Length);
					w.Bytes(text);
				}
				break;
		}
	}

	private static byte[] Done(byte token, int status, long rowCount, int command = 0)
	{
		Writer w = new Writer();
		w.Byte(token);
		w.UShort(status);
		w.UShort(command);	// current command: SELECT (0xC1) or one that changes rows
		w.Long(rowCount < 0 ? 0 : rowCount);
		return w.ToArray();
	}

	private static byte[] Error(string text, int number = 50000)
	{
		Writer body = new Writer();
		body.Int(number);
		body.Byte(1);	// state
		body.Byte(16);	// class: an error the user can correct
		body.UShort(text.Length);
		body.Chars(text);
		body.BVarChar("localhost");
		body.BVarChar("");
		body.Int(1);	// line number
		byte[] bytes = body.ToArray();
		Writer w = new Writer();
		w.Byte(0xAA);
		w.UShort(bytes.Length);
		w.Bytes(bytes);
		return w.ToArray();
	}

	private static byte[] Concat(byte[] first, byte[] second)
	{
		Writer w = new Writer();
		w.Bytes(first);
		w.Bytes(second);
		return w.ToArray();
	}

	class Writer
	{
		private readonly MemoryStream data = new MemoryStream();

		public void Byte(byte value) { data.WriteByte(value); }
		public void Bytes(byte[] value) { data.Write(value, 0, value.Length); }
		public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
		public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }
		public void Long(long value) { Bytes(BitConverter.GetBytes(value)); }
		public void Chars(string value) { Bytes(Encoding.Unicode.GetBytes(value)); }
		public byte[] ToArray() { return data.ToArray(); }

		public void BVarChar(string value)
		{
			Byte((byte)value.Length);
			Chars(value);
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			Byte(0xE3);
			UShort(3 + (newValue.Length + oldValue.Length) * 2);
			Byte(type);
			BVarChar(newValue);
			BVarChar(oldValue);
		}
	}

	class Reader
	{
		private readonly byte[] data;
		private int position;

		public Reader(byte[] data, int position)
		{
			this.data = data;
			this.position = position;
		}

		public bool End { get { return position >= data.Length; } }
		public byte Byte() { return data[position++]; }
		public int UShort() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
		public int Int() { position += 4; return BitConverter.ToInt32(data, position - 4); }
		public long Long() { position += 8; return BitConverter.ToInt64(data, position - 8); }

		public byte[] Bytes(int count)
		{
			byte[] result = new byte[count];
			Array.Copy(data, position, result, 0, count);
			position += count;
			return result;
		}

		public string Chars(int count)
		{
			position += count * 2;
			return Encoding.Unicode.GetString(data, position - count * 2, count * 2);
		}

		// A parameter's TYPE_INFO and value.
		public object Value()
		{
			byte type = Byte();
			switch (type)
			{
				case 0x26:	// INTN
				case 0x68:	// BITN
				case 0x6D:	// FLTN
					Byte();
					int length = Byte();
					if (length == 0)
						return null;
					byte[] bytes = Bytes(length);
					if (type == 0x6D)
						return length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
					return length == 1 ? bytes[0] : length == 2 ? BitConverter.ToInt16(bytes, 0) : length == 4 ? BitConverter.ToInt32(bytes, 0) : (object)BitConverter.ToInt64(bytes, 0);
				case 0xE7:	// NVARCHAR
				case 0xEF:	// NCHAR
				case 0xA7:	// VARCHAR
				case 0xAF:	// CHAR
					Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
					int maxLength = UShort();
					Bytes(5);	// collation
					if (maxLength != 0xFFFF)
					{
						int size = UShort();
						return size == 0xFFFF ? null : encoding.GetString(Bytes(size));
					}
					if (Long() == -1)
						return null;
					MemoryStream text = new MemoryStream();
					int chunk;
					while ((chunk = Int()) != 0)
						text.Write(Bytes(chunk), 0, chunk);
					return encoding.GetString(text.ToArray());
				default:
					// Parameters of any other type, datetime and decimal among them, fail here,
					// where SQL Server accepts them.
					throw new NotSupportedException("Unsupported parameter type 0x" + type.ToString("X2"));
			}
		}
	}
}
