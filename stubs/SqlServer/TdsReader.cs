// Stand-in for SQL Server: reads the fields of a client's TDS message, and the typed parameter
// values of its RPC calls, as the values that SQLite binds. It is not SQL Server. See README.md.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// A cursor over one TDS message.
	/// </summary>
	public class TdsReader
	{
		private byte[] data;
		public int Position;
		/// <summary>
		/// The type of the last value read, in the words of a column declaration.
		/// </summary>
		public string Declared;

		public TdsReader(byte[] data)
		{
			this.data = data;
		}

		public int Length
		{
			get { return data.Length; }
		}

		public byte Peek()
		{
			return data[Position];
		}

		public byte Byte()
		{
			return data[Position++];
		}

		public void Skip(long count)
		{
			Position += (int)count;
		}

		public int UInt16()
		{
			int value = data[Position] | (data[Position + 1] << 8);
			Position += 2;
			return value;
		}

		public uint UInt32()
		{
			uint value = BitConverter.ToUInt32(data, Position);
			Position += 4;
			return value;
		}

		public byte[] Bytes(int count)
		{
			byte[] bytes = new byte[count];
			Array.Copy(data, Position, bytes, 0, count);
			Position += count;
			return bytes;
		}

		public string UnicodeString(int chars)
		{
			string value = Encoding.Unicode.GetString(data, Position, chars * 2);
			Position += chars * 2;
			return value;
		}

		/// <summary>
		/// Reads a TYPE_INFO and the value after it: integers as long, floating and decimal
		/// numbers as double, date and time as text that SQLite orders, text as string, binary as
		/// byte[], NULL as DBNull.
		/// </summary>
		public object Value()
		{
			byte type = Byte();
			Declared = type == 0x32 || type == 0x68 ? "bit" : type == 0x3D || type == 0x6F ? "datetime"
				: type == 0x3E || type == 0x3B || type == 0x6D ? "float" : "bigint";
			switch (type)
			{
				case 0x30: return (long)Byte();
				case 0x32: return (long)Byte();
				case 0x34: return (long)BitConverter.ToInt16(Bytes(2), 0);
				case 0x38: return (long)BitConverter.ToInt32(Bytes(4), 0);
				case 0x7F: return BitConverter.ToInt64(Bytes(8), 0);
				case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
				case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);
				case 0x3D: return DateTimeValue(8);
				case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
				{
					int max = Byte();
					if (type == 0x26 && max < 8)
						Declared = max == 4 ? "int" : max == 2 ? "smallint" : "tinyint";
					else if (type == 0x6E)
						Declared = "money";
					else if (type == 0x24)
						Declared = "uniqueidentifier";
					int length = Byte();
					if (length == 0)
						return DBNull.Value;
					if (type == 0x6F)
						return DateTimeValue(length);
					byte[] bytes = Bytes(length);
					if (type == 0x24)
						return new Guid(bytes).ToString();
					if (type == 0x6D)
						return length == 4 ? (double)BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
					if (type == 0x6E)
					{
						long money = length == 4 ? BitConverter.ToInt32(bytes, 0)
							: ((long)BitConverter.ToInt32(bytes, 0) << 32) | BitConverter.ToUInt32(bytes, 4);
						// Money comes back as a double, so it can lose the exact four-decimal
						// value that SQL Server keeps for money.
						return money / 10000.0;
					}
					long n = 0;
					for (int i = length - 1; i >= 0; i--)
						n = (n << 8) | bytes[i];
					if (length == 2)
						n = (short)n;
					else if (length == 4)
						n = (int)n;
					return n;
				}
				case 0x6A: case 0x6C:
				{
					Byte();
					int precision = Byte();
					int scale = Byte();
					Declared = "decimal(" + precision + "," + scale + ")";
					int length = Byte();
					if (length == 0)
						return DBNull.Value;
					bool positive = Byte() == 1;
					byte[] bytes = Bytes(length - 1);
					int[] bits = new int[4];
					for (int i = 0; i < bytes.Length && i < 12; i++)
						bits[i / 4] |= bytes[i] << (8 * (i % 4));
					decimal d = new decimal(bits[0], bits[1], bits[2], !positive, (byte)scale);
					return (double)d;
				}
				case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
				{
					int max = UInt16();
					bool text = type != 0xA5 && type != 0xAD;
					Declared = (text ? "nvarchar" : "varbinary") + (max == 0xFFFF ? "(max)" : text ? "(4000)" : "(8000)");
					if (text)
						Skip(5);
					byte[] bytes;
					if (max == 0xFFFF)
						bytes = PartiallyLengthPrefixed();
					else
					{
						int length = UInt16();
						bytes = length == 0xFFFF ? null : Bytes(length);
					}
					return Decode(type, bytes);
				}
				case 0x22: case 0x23: case 0x63:
				{
					UInt32();
					Declared = type == 0x22 ? "image" : "ntext";
					if (type != 0x22)
						Skip(5);
					uint length = UInt32();
					return Decode(type, length == 0xFFFFFFFF ? null : Bytes((int)length));
				}
			}
			// TYPE_INFOs that SQL Server accepts, such as date, time, datetime2 and
			// datetimeoffset, end here with an error in this stub.
			throw new InvalidOperationException("Unsupported parameter type 0x" + type.ToString("X2") + ".");
		}

		private byte[] PartiallyLengthPrefixed()
		{
			ulong total = BitConverter.ToUInt64(Bytes(8), 0);
			if (total == ulong.MaxValue)
				return null;
			MemoryStream bytes = new MemoryStream();
			uint chunk;
			while ((chunk = UInt32()) != 0)
				bytes.Write(Bytes((int)chunk), 0, (int)chunk);
			return bytes.ToArray();
		}

		private static object Decode(byte type, byte[] bytes)
		{
			if (bytes == null)
				return DBNull.Value;
			if (type == 0xE7 || type == 0xEF || type == 0x63)
				return Encoding.Unicode.GetString(bytes);
			if (type == 0xA7 || type == 0xAF || type == 0x23)
				return Encoding.GetEncoding(28591).GetString(bytes);
			return bytes;
		}

		private object DateTimeValue(int length)
		{
			DateTime t;
			if (length == 4)
			{
				int days = UInt16();
				int minutes = UInt16();
				t = new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
			}
			else
			{
				int days = (int)UInt32();
				uint ticks = UInt32();
				t = new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * 100000.0 / 3));
			}
			return t.ToString("yyyy-MM-dd HH:mm:ss.fff");
		}
	}
}
