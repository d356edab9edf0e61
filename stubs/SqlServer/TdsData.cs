// Part of the SQL Server stand-in: TDS's little-endian reading and writing, the RPC parameters it
// receives and the result sets it sends (MS-TDS: TYPE_INFO, COLMETADATA, ROW).
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer
{
    public class TdsReader
    {
        readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data) { this.data = data; }

        public int Remaining => data.Length - Position;
        public byte Peek() => data[Position];
        public byte Byte() => data[Position++];
        public ushort UShort() { ushort v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(data, Position); Position += 8; return v; }
        public byte[] Bytes(int count) { byte[] v = new byte[count]; Buffer.BlockCopy(data, Position, v, 0, count); Position += count; return v; }
        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

        /// <summary>A partially length-prefixed value: chunks until one of length 0, or null.</summary>
        public byte[] Plp()
        {
            if ((ulong)Long() == ulong.MaxValue) return null;
            MemoryStream value = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0) value.Write(Bytes(chunk), 0, chunk);
            return value.ToArray();
        }
    }

    public class TdsWriter
    {
        readonly MemoryStream data = new MemoryStream();

        public int Length => (int)data.Length;
        public byte[] ToArray() => data.ToArray();
        public TdsWriter Byte(byte v) { data.WriteByte(v); return this; }
        public TdsWriter Bytes(byte[] v) { data.Write(v, 0, v.Length); return this; }
        public TdsWriter UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public TdsWriter Int(int v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter Long(long v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter BVarChar(string v) => Byte((byte)v.Length).Bytes(Encoding.Unicode.GetBytes(v));
        public TdsWriter USVarChar(string v) => UShort(v.Length).Bytes(Encoding.Unicode.GetBytes(v));
    }

    /// <summary>One parameter of an RPC request, read from its TYPE_INFO and value.</summary>
    public class Parameter
    {
        public string Name;
        public object Value;

        public static Parameter Read(TdsReader r)
        {
            Parameter p = new Parameter { Name = r.Unicode(r.Byte()) };
            r.Byte(); // status flags
            byte type = r.Byte();
            switch (type)
            {
                case 0x26: // INTN
                    {
                        r.Byte();
                        int length = r.Byte();
                        p.Value = length switch
                        {
                            0 => null,
                            1 => (short)r.Byte(),
                            2 => (short)r.UShort(),
                            4 => r.Int(),
                            _ => (object)r.Long()
                        };
                        break;
                    }
                case 0x68: // BITN
                    r.Byte();
                    p.Value = r.Byte() == 0 ? null : (object)(r.Byte() != 0);
                    break;
                case 0x6F: // DATETIMN
                    {
                        r.Byte();
                        int length = r.Byte();
                        if (length == 8)
                        {
                            int days = r.Int();
                            uint ticks = (uint)r.Int();
                            p.Value = new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(ticks * 10 / 3.0);
                        }
                        else if (length == 4)
                        {
                            int days = r.UShort(), minutes = r.UShort();
                            p.Value = new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                        }
                        break;
                    }
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                    {
                        int maxLength = r.UShort();
                        r.Bytes(5); // collation
                        byte[] bytes = maxLength == 0xFFFF ? r.Plp() : ReadShortBytes(r);
                        // Single-byte text is read as Latin-1 whatever collation came with it,
                        // while SQL Server decodes it by the code page of that collation.
                        if (bytes != null) p.Value = type >= 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                        break;
                    }
                case 0xF1: // XML
                    {
                        if (r.Byte() != 0)
                        {
                            r.Unicode(r.Byte());
                            r.Unicode(r.Byte());
                            r.Unicode(r.UShort());
                        }
                        byte[] bytes = r.Plp();
                        if (bytes != null) p.Value = DecodeXml(bytes);
                        break;
                    }
                default:
                    throw new InvalidDataException("Unsupported parameter type 0x" + type.ToString("X2") + " for " + p.Name);
            }
            return p;
        }

        static byte[] ReadShortBytes(TdsReader r)
        {
            int length = r.UShort();
            return length == 0xFFFF ? null : r.Bytes(length);
        }

        /// <summary>XML travels as UTF-16, with or without its byte order mark.</summary>
        static string DecodeXml(byte[] bytes)
        {
            string xml = Encoding.Unicode.GetString(bytes);
            return xml.Length > 0 && xml[0] == '\uFEFF' ? xml.Substring(1) : xml;
        }

        /// <summary>
        /// Numbers and flags keep their type; text goes untyped, so that PostgreSQL converts it to
        /// the type the statement needs, as SQL Server converts an nvarchar to an int column.
        /// </summary>
        public NpgsqlParameter ToNpgsql()
        {
            NpgsqlParameter parameter = new NpgsqlParameter { Value = Value ?? DBNull.Value };
            if (Value is int) parameter.NpgsqlDbType = NpgsqlDbType.Integer;
            else if (Value is short) parameter.NpgsqlDbType = NpgsqlDbType.Smallint;
            else if (Value is long) parameter.NpgsqlDbType = NpgsqlDbType.Bigint;
            else if (Value is bool) parameter.NpgsqlDbType = NpgsqlDbType.Boolean;
            else if (Value is DateTime) parameter.NpgsqlDbType = NpgsqlDbType.Timestamp;
            else parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            return parameter;
        }
    }

    /// <summary>Writes a PostgreSQL result as COLMETADATA and ROW tokens with SQL Server's types.</summary>
    public static class ResultSet
    {
        enum Kind { Int, SmallInt, Bit, DateTime, Text }

        public static long Write(TdsWriter response, NpgsqlDataReader reader)
        {
            Kind[] kinds = new Kind[reader.FieldCount];
            response.Byte(0x81).UShort(kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                // Every column is announced as nullable, whatever its definition in the database,
                // while SQL Server reports each column's real nullability.
                response.Int(0).UShort(0x0001); // user type, nullable
                switch (reader.GetDataTypeName(i))
                {
                    case "integer": kinds[i] = Kind.Int; response.Byte(0x26).Byte(4); break;
                    case "smallint": kinds[i] = Kind.SmallInt; response.Byte(0x26).Byte(2); break;
                    case "boolean": kinds[i] = Kind.Bit; response.Byte(0x68).Byte(1); break;
                    // A date or a timestamp with time zone goes out as a plain datetime here,
                    // while SQL Server sends its date and datetimeoffset columns in their own
                    // types.
                    case "date":
                    case "timestamp without time zone":
                    case "timestamp with time zone": kinds[i] = Kind.DateTime; response.Byte(0x6F).Byte(8); break;
                    // Every other type, bigint and numeric included, is sent as nvarchar(max)
                    // text, while SQL Server sends such columns in their own types.
                    default: kinds[i] = Kind.Text; response.Byte(0xE7).UShort(0xFFFF).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                }
                response.BVarChar(reader.GetName(i));
            }

            long rows = 0;
            while (reader.Read())
            {
                rows++;
                response.Byte(0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    bool isNull = reader.IsDBNull(i);
                    switch (kinds[i])
                    {
                        case Kind.Int: if (isNull) response.Byte(0); else response.Byte(4).Int(reader.GetInt32(i)); break;
                        case Kind.SmallInt: if (isNull) response.Byte(0); else response.Byte(2).UShort(reader.GetInt16(i)); break;
                        case Kind.Bit: if (isNull) response.Byte(0); else response.Byte(1).Byte(reader.GetBoolean(i) ? (byte)1 : (byte)0); break;
                        case Kind.DateTime:
                            if (isNull) response.Byte(0);
                            else
                            {
                                DateTime value = Convert.ToDateTime(reader.GetValue(i));
                                TimeSpan sinceEpoch = value - new DateTime(1900, 1, 1);
                                response.Byte(8).Int(sinceEpoch.Days).Int((int)Math.Round((sinceEpoch - TimeSpan.FromDays(sinceEpoch.Days)).TotalMilliseconds * 0.3));
                            }
                            break;
                        default:
                            if (isNull) response.Long(-1);
                            else
                            {
                                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                                response.Long(text.Length);
                                if (text.Length > 0) response.Int(text.Length).Bytes(text);
                                response.Int(0);
                            }
                            break;
                    }
                }
            }
            return rows;
        }
    }
}
