// Stand-in for SQL Server: the TDS 7.4 side of one client connection. It is not SQL Server; it
// answers PRELOGIN, LOGIN7, SQL batches, RPC calls (sp_executesql and kept procedures),
// transaction-manager requests and attentions as System.Data.SqlClient sends them, over plain TCP
// (no encryption). See README.md.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// Serves one client: reads its messages and writes the token streams that answer them.
	/// </summary>
	public class TdsSession
	{
		private const byte TypeInt = 0x26, TypeBit = 0x68, TypeFloat = 0x6D, TypeDecimal = 0x6A,
			TypeDateTime = 0x6F, TypeNVarChar = 0xE7, TypeVarBinary = 0xA5;
		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

		private TcpClient client;
		private NetworkStream stream;
		private string folder;
		private SqliteEngine engine;
		private int packetSize = 4096;
		private long transactionId = 0;
		private MemoryStream output = new MemoryStream();

		public TdsSession(TcpClient client, string folder)
		{
			this.client = client;
			this.folder = folder;
			stream = client.GetStream();
		}

		public void Run()
		{
			try
			{
				byte type, status;
				byte[] message;
				while ((message = ReadMessage(out type, out status)) != null)
				{
					if ((status & 0x18) != 0 && engine != null)
						engine.Reset();
					Handle(type, message);
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException) && Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") != null)
					Console.Error.WriteLine(e);
			}
			finally
			{
				if (engine != null)
					engine.Close();
				client.Close();
			}
		}

		#region Messages
		private byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			status = 0;
			while (true)
			{
				if (!ReadFully(header, 8))
					return null;
				type = header[0];
				status |= header[1];
				int length = (header[2] << 8) | header[3];
				byte[] data = new byte[length - 8];
				if (!ReadFully(data, data.Length))
					return null;
				message.Write(data, 0, data.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private bool ReadFully(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		private void Send(byte type)
		{
			byte[] data = output.ToArray();
			output = new MemoryStream();
			if (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "2")
				Console.Error.WriteLine("OUT: " + BitConverter.ToString(data));
			int offset = 0;
			byte packet = 1;
			do
			{
				int chunk = Math.Min(packetSize - 8, data.Length - offset);
				bool last = offset + chunk >= data.Length;
				byte[] header = { type, (byte)(last ? 1 : 0), (byte)((chunk + 8) >> 8), (byte)(chunk + 8), 0, 0x34, packet++, 0 };
				stream.Write(header, 0, 8);
				stream.Write(data, offset, chunk);
				offset += chunk;
			}
			while (offset < data.Length);
			stream.Flush();
		}

		private void Handle(byte type, byte[] message)
		{
			if (type == 0x12)
			{
				PreLogin();
				return;
			}
			if (type == 0x10)
			{
				Login(message);
				return;
			}
			if (type == 0x06)
			{
				// An attention is answered at once with a DONE that acknowledges it. Each request
				// runs to its end before the next message is read, so nothing is cancelled, unlike
				// SQL Server, which stops the running batch.
				Done(0xFD, 0x20, 0, 0);
				Send(0x04);
				return;
			}
			try
			{
				TdsReader reader = new TdsReader(message);
				if (type != 0x03)
					reader.Skip(reader.UInt32() - 4);
				if (type == 0x01)
					Batch(reader.UnicodeString((message.Length - reader.Position) / 2));
				else if (type == 0x03)
					Rpc(reader);
				else if (type == 0x0E)
					Transaction(reader.UInt16());
				else
					throw new InvalidOperationException("Unsupported TDS message type " + type + ".");
			}
			catch (Exception e)
			{
				if (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") != null)
					Console.Error.WriteLine(e);
				output = new MemoryStream();
				Error(e.Message);
				Done(0xFD, 0x02, 0, 0);
			}
			Send(0x04);
		}
		#endregion

		#region Login
		private void PreLogin()
		{
			// VERSION, ENCRYPTION (not supported), INSTOPT, MARS, then the terminator.
			byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
				0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };
			output.Write(options, 0, options.Length);
			Send(0x04);
		}

		/// <summary>
		/// Only the packet size and database are read from LOGIN7. The user name and password are
		/// never checked, so any login succeeds, whereas SQL Server rejects bad credentials.
		/// </summary>
		private void Login(byte[] message)
		{
			TdsReader reader = new TdsReader(message);
			reader.Position = 8;
			int requested = (int)reader.UInt32();
			if (requested >= 512 && requested <= 32767)
				packetSize = requested;
			reader.Position = 68;
			int offset = reader.UInt16();
			int length = reader.UInt16();
			reader.Position = offset;
			string database = length > 0 ? reader.UnicodeString(length) : "master";
			engine = new SqliteEngine(folder, database);

			EnvChange(1, database, "master");
			byte[] collation = { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 };
			output.WriteByte(0xE3);
			WriteUInt16(collation.Length);
			output.Write(collation, 0, collation.Length);
			string program = "Microsoft SQL Server";
			output.WriteByte(0xAD);
			WriteUInt16(1 + 4 + 1 + program.Length * 2 + 4);
			output.WriteByte(1);
			output.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
			WriteBVarChar(program);
			output.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 }, 0, 4);
			EnvChange(4, packetSize.ToString(), "4096");
			Done(0xFD, 0, 0, 0);
			Send(0x04);
		}
		#endregion

		#region Requests
		private void Batch(string sql)
		{
			ArrayList results = new ArrayList();
			engine.Execute(sql, null, results);
			WriteResults(results, 0xFD);
			Done(0xFD, 0, 0xC1, 0);
		}

		private void Rpc(TdsReader reader)
		{
			reader.Skip(reader.UInt32() - 4);
			while (reader.Position < reader.Length)
			{
				string name;
				int nameLength = reader.UInt16();
				if (nameLength == 0xFFFF)
				{
					int procId = reader.UInt16();
					// Of the procedure ids that SQL Server knows, such as those of sp_prepare and
					// sp_execute, only the one for sp_executesql is served here; any other fails.
					if (procId != 10)
						throw new InvalidOperationException("Unsupported procedure id " + procId + ".");
					name = "sp_executesql";
				}
				else
					name = reader.UnicodeString(nameLength);
				reader.UInt16();
				ArrayList names = new ArrayList();
				ArrayList values = new ArrayList();
				// The declared type of each output parameter; null for an input.
				ArrayList outputs = new ArrayList();
				while (reader.Position < reader.Length && reader.Peek() != 0x80 && reader.Peek() != 0xFF)
				{
					names.Add(reader.UnicodeString(reader.Byte()));
					bool byReference = (reader.Byte() & 0x01) != 0;
					values.Add(reader.Value());
					outputs.Add(byReference ? reader.Declared : null);
				}
				ArrayList results = new ArrayList();
				bool batch = name.ToLowerInvariant() == "sp_executesql";
				Hashtable parameters = new Hashtable(StringComparer.OrdinalIgnoreCase);
				for (int i = batch ? 2 : 0; i < names.Count; i++)
					parameters[names[i]] = values[i];
				int status = batch ? engine.Execute((string)values[0], parameters, results)
					: engine.CallProcedure(name, parameters, results);
				WriteResults(results, 0xFF);
				output.WriteByte(0x79);
				WriteUInt32((uint)status);
				for (int i = 0; i < names.Count; i++)
				{
					if (outputs[i] != null)
						ReturnValue(i, (string)names[i], ColumnType.Of((string)outputs[i], new ArrayList(), 0), parameters[names[i]]);
				}
				bool more = reader.Position < reader.Length;
				if (more)
					reader.Byte();
				Done(0xFE, more ? 1 : 0, 0xE0, 0);
			}
		}

		/// <summary>
		/// Only begin, commit and rollback requests are served; other transaction-manager requests
		/// that SQL Server accepts, such as save points, fail here. Descriptors are counted up from
		/// one rather than issued as SQL Server does.
		/// </summary>
		private void Transaction(int request)
		{
			if (request == 5)
			{
				engine.Begin();
				transactionId++;
				TransactionChange(8, true);
			}
			else if (request == 7)
			{
				engine.Commit();
				TransactionChange(9, false);
			}
			else if (request == 8)
			{
				engine.Rollback();
				TransactionChange(10, false);
			}
			else
				throw new InvalidOperationException("Unsupported transaction request " + request + ".");
			Done(0xFD, 0, 0, 0);
		}

		private void TransactionChange(byte type, bool begin)
		{
			output.WriteByte(0xE3);
			WriteUInt16(11);
			output.WriteByte(type);
			output.WriteByte((byte)(begin ? 8 : 0));
			if (begin)
				output.Write(BitConverter.GetBytes(transactionId), 0, 8);
			output.WriteByte((byte)(begin ? 0 : 8));
			if (!begin)
				output.Write(BitConverter.GetBytes(transactionId), 0, 8);
		}
		#endregion

		#region Results
		private void WriteResults(ArrayList results, byte doneToken)
		{
			foreach (StatementResult result in results)
			{
				if (result.Columns == null)
				{
					if (result.RecordsAffected >= 0)
						Done(doneToken, 0x11, 0xC3, result.RecordsAffected);
					continue;
				}
				ColumnType[] types = new ColumnType[result.Columns.Length];
				for (int i = 0; i < types.Length; i++)
					types[i] = ColumnType.Of(result.Columns[i].DeclType, result.Rows, i);
				ColumnMetadata(result.Columns, types);
				if (result.Browse)
					BrowseInfo(result.Columns);
				foreach (object[] row in result.Rows)
				{
					output.WriteByte(0xD1);
					for (int i = 0; i < row.Length; i++)
						WriteValue(types[i], row[i]);
				}
				Done(doneToken, 0x11, 0xC1, result.Rows.Count);
			}
		}

		private void ColumnMetadata(ColumnInfo[] columns, ColumnType[] types)
		{
			output.WriteByte(0x81);
			WriteUInt16(columns.Length);
			for (int i = 0; i < columns.Length; i++)
			{
				WriteUInt32(0);
				// Every column goes as nullable and updatable: Mono's SqlClient reads a nullable
				// type of a column marked not nullable as if it were fixed-length.
				WriteUInt16(0x01 | 0x08);
				TypeInfo(types[i]);
				WriteBVarChar(columns[i].Name);
			}
		}

		private void TypeInfo(ColumnType type)
		{
			output.WriteByte(type.Type);
			if (type.Type == TypeNVarChar || type.Type == TypeVarBinary)
			{
				WriteUInt16(type.Length);
				if (type.Type == TypeNVarChar)
					output.Write(Collation, 0, 5);
			}
			else
			{
				output.WriteByte((byte)type.Length);
				if (type.Type == TypeDecimal)
				{
					output.WriteByte(type.Precision);
					output.WriteByte(type.Scale);
				}
			}
		}

		/// <summary>
		/// RETURNVALUE: the value that a procedure gives an output parameter.
		/// </summary>
		private void ReturnValue(int ordinal, string name, ColumnType type, object value)
		{
			output.WriteByte(0xAC);
			WriteUInt16(ordinal);
			WriteBVarChar(name);
			output.WriteByte(0x01);
			WriteUInt32(0);
			WriteUInt16(0x01);
			TypeInfo(type);
			WriteValue(type, value);
		}

		/// <summary>
		/// TABNAME and COLINFO: the base table of each column and which columns are its key, as
		/// browse mode (SET NO_BROWSETABLE ON) asks.
		/// </summary>
		private void BrowseInfo(ColumnInfo[] columns)
		{
			ArrayList tables = new ArrayList();
			foreach (ColumnInfo column in columns)
			{
				if (!string.IsNullOrEmpty(column.BaseTable) && !tables.Contains(column.BaseTable))
					tables.Add(column.BaseTable);
			}
			MemoryStream data = new MemoryStream();
			foreach (string table in tables)
			{
				data.WriteByte(1);
				data.WriteByte((byte)table.Length);
				data.WriteByte((byte)(table.Length >> 8));
				byte[] text = Encoding.Unicode.GetBytes(table);
				data.Write(text, 0, text.Length);
			}
			output.WriteByte(0xA4);
			WriteUInt16((int)data.Length);
			data.WriteTo(output);

			data = new MemoryStream();
			for (int i = 0; i < columns.Length; i++)
			{
				int table = tables.IndexOf(columns[i].BaseTable) + 1;
				bool renamed = table > 0 && columns[i].BaseColumn != null && columns[i].BaseColumn != columns[i].Name;
				data.WriteByte((byte)(i + 1));
				data.WriteByte((byte)table);
				data.WriteByte((byte)((table == 0 ? 0x04 : 0) | (columns[i].IsKey ? 0x08 : 0) | (renamed ? 0x20 : 0)));
				if (renamed)
				{
					data.WriteByte((byte)columns[i].BaseColumn.Length);
					byte[] text = Encoding.Unicode.GetBytes(columns[i].BaseColumn);
					data.Write(text, 0, text.Length);
				}
			}
			output.WriteByte(0xA5);
			WriteUInt16((int)data.Length);
			data.WriteTo(output);
		}

		private void WriteValue(ColumnType type, object value)
		{
			bool isNull = value == null || value is DBNull;
			if (type.Type == TypeNVarChar || type.Type == TypeVarBinary)
			{
				byte[] bytes = null;
				if (!isNull)
				{
					if (type.Type == TypeVarBinary)
						bytes = value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value));
					else
						bytes = Encoding.Unicode.GetBytes(Text(value));
				}
				if (type.Length != 0xFFFF)
				{
					WriteUInt16(isNull ? 0xFFFF : bytes.Length);
				}
				else if (isNull)
				{
					output.Write(BitConverter.GetBytes(ulong.MaxValue), 0, 8);
				}
				else
				{
					output.Write(BitConverter.GetBytes((ulong)bytes.Length), 0, 8);
					if (bytes.Length > 0)
						WriteUInt32((uint)bytes.Length);
					output.Write(bytes, 0, bytes.Length);
					WriteUInt32(0);
					return;
				}
				if (!isNull)
					output.Write(bytes, 0, bytes.Length);
				return;
			}
			if (isNull)
			{
				output.WriteByte(0);
				return;
			}
			output.WriteByte((byte)type.Length);
			if (type.Type == TypeInt)
			{
				long n = Convert.ToInt64(value);
				for (int i = 0; i < type.Length; i++)
					output.WriteByte((byte)(n >> (8 * i)));
			}
			else if (type.Type == TypeBit)
				output.WriteByte((byte)(Convert.ToBoolean(value) ? 1 : 0));
			else if (type.Type == TypeFloat)
				output.Write(BitConverter.GetBytes(Convert.ToDouble(value)), 0, 8);
			else if (type.Type == TypeDecimal)
			{
				decimal d = Math.Round(Convert.ToDecimal(value), type.Scale);
				output.WriteByte((byte)(d < 0 ? 0 : 1));
				d = Math.Abs(d);
				for (int i = 0; i < type.Scale; i++)
					d *= 10;
				int[] bits = decimal.GetBits(decimal.Truncate(d));
				for (int i = 0; i < 4; i++)
					WriteUInt32((uint)(i < 3 ? bits[i] : 0));
			}
			else
			{
				DateTime t = value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value));
				int days = (t.Date - BaseDate).Days;
				long ticks = (long)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3);
				WriteUInt32((uint)days);
				WriteUInt32((uint)ticks);
			}
		}

		private static string Text(object value)
		{
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
			if (value is byte[])
				return Encoding.UTF8.GetString((byte[])value);
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		#endregion

		#region Tokens
		private void Done(byte token, int status, int command, long count)
		{
			output.WriteByte(token);
			WriteUInt16(status);
			WriteUInt16(command);
			output.Write(BitConverter.GetBytes(count), 0, 8);
		}

		private void Error(string message)
		{
			string server = "127.0.0.1";
			output.WriteByte(0xAA);
			WriteUInt16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
			WriteUInt32(50000);
			output.WriteByte(1);
			output.WriteByte(16);
			WriteUInt16(message.Length);
			byte[] text = Encoding.Unicode.GetBytes(message);
			output.Write(text, 0, text.Length);
			WriteBVarChar(server);
			WriteBVarChar("");
			WriteUInt32(1);
		}

		private void EnvChange(byte type, string newValue, string oldValue)
		{
			output.WriteByte(0xE3);
			WriteUInt16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
			output.WriteByte(type);
			WriteBVarChar(newValue);
			WriteBVarChar(oldValue);
		}

		private void WriteBVarChar(string value)
		{
			output.WriteByte((byte)value.Length);
			byte[] text = Encoding.Unicode.GetBytes(value);
			output.Write(text, 0, text.Length);
		}

		private void WriteUInt16(int value)
		{
			output.WriteByte((byte)value);
			output.WriteByte((byte)(value >> 8));
		}

		private void WriteUInt32(uint value)
		{
			output.Write(BitConverter.GetBytes(value), 0, 4);
		}
		#endregion
	}

	/// <summary>
	/// The TDS type that a column goes out as: from its declared SQLite type, or, where it has
	/// none, from its values.
	/// </summary>
	public class ColumnType
	{
		public byte Type;
		public int Length;
		public byte Precision;
		public byte Scale;

		private ColumnType(byte type, int length)
		{
			Type = type;
			Length = length;
		}

		public static ColumnType Of(string declared, ArrayList rows, int index)
		{
			string decl = (declared ?? "").ToLowerInvariant().Trim();
			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(decl, @"^(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?");
			string name = m.Groups[1].Value;
			string size = m.Groups[2].Value;
			switch (name)
			{
				case "int":
				case "integer":
					return new ColumnType(0x26, name == "int" ? 4 : 8);
				case "smallint":
					return new ColumnType(0x26, 2);
				case "tinyint":
					return new ColumnType(0x26, 1);
				case "bigint":
					return new ColumnType(0x26, 8);
				case "bit":
					return new ColumnType(0x68, 1);
				case "float":
				case "real":
				case "double":
					return new ColumnType(0x6D, 8);
				case "decimal":
				case "numeric":
				case "money":
					ColumnType d = new ColumnType(0x6A, 17);
					d.Precision = (byte)(size.Length > 0 ? int.Parse(size) : 18);
					// money becomes decimal with scale 4 here, whereas SQL Server sends its own
					// money type.
					d.Scale = (byte)(m.Groups[3].Value.Length > 0 ? int.Parse(m.Groups[3].Value) : (name == "money" ? 4 : 0));
					return d;
				case "datetime":
				case "smalldatetime":
				case "date":
				case "datetime2":
					// date and datetime2 columns go out as datetime, whereas SQL Server sends
					// their own types with their own range and precision.
					return new ColumnType(0x6F, 8);
				case "char":
				case "nchar":
				case "varchar":
				case "nvarchar":
					int n = size.Length > 0 && size != "max" ? int.Parse(size) : (size == "max" ? 0xFFFF : 1);
					// char and varchar columns go out as nvarchar, whereas SQL Server sends them
					// as single-byte varchar in the column's collation.
					return new ColumnType(0xE7, n > 4000 ? 0xFFFF : n * 2);
				case "text":
				case "ntext":
				case "xml":
				case "uniqueidentifier":
					// uniqueidentifier and xml columns go out as nvarchar(max) text, unlike SQL
					// Server, which sends its own GUID and XML types.
					return new ColumnType(0xE7, 0xFFFF);
				case "image":
				case "blob":
				case "binary":
				case "varbinary":
					int b = size.Length > 0 && size != "max" ? int.Parse(size) : 0xFFFF;
					return new ColumnType(0xA5, b > 8000 ? 0xFFFF : b);
			}
			foreach (object[] row in rows)
			{
				object value = row[index];
				if (value is long || value is int)
					return new ColumnType(0x26, 8);
				if (value is double)
					return new ColumnType(0x6D, 8);
				if (value is byte[])
					return new ColumnType(0xA5, 0xFFFF);
				if (value is string)
					return new ColumnType(0xE7, 0xFFFF);
			}
			return new ColumnType(0xE7, 0xFFFF);
		}
	}
}
