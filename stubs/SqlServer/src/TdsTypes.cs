// Stands in for SQL Server (part of the TDS stand-in, see Program.cs): TDS byte reading/writing and the data
// types (TYPE_INFO and values) of parameters, result columns and output values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Little-endian reader over one TDS message payload.</summary>
    sealed class TdsReader
    {
        readonly byte[] buf;
        public int Pos;

        public TdsReader(byte[] buf, int pos = 0) { this.buf = buf; Pos = pos; }

        public bool AtEnd => Pos >= buf.Length;
        public byte Byte() => buf[Pos++];
        public ushort UShort() { var v = BitConverter.ToUInt16(buf, Pos); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(buf, Pos); Pos += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(buf, Pos); Pos += 4; return v; }
        public long Long() { var v = BitConverter.ToInt64(buf, Pos); Pos += 8; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(buf, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(buf, Pos, b, 0, n); Pos += n; return b; }
        public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(buf, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Ucs2(Byte());
        public string UsVarChar() => Ucs2(UShort());
    }

    /// <summary>Little-endian writer for TDS tokens.</summary>
    sealed class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() => ms.ToArray();
        public int Length => (int)ms.Length;
        public void Byte(byte v) => ms.WriteByte(v);
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void UInt(uint v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));
        public void ULong(ulong v) => Bytes(BitConverter.GetBytes(v));
        public void Ucs2(string s) => Bytes(Encoding.Unicode.GetBytes(s));
        public void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); Byte((byte)s.Length); Ucs2(s); }
        public void UsVarChar(string s) { s = s ?? ""; if (s.Length > 65535) s = s.Substring(0, 65535); UShort(s.Length); Ucs2(s); }
    }

    /// <summary>A TDS data type: its TYPE_INFO and how its values are read and written.</summary>
    sealed class TdsType
    {
        // Type codes (MS-TDS 2.2.5.4)
        public const byte NULLTYPE = 0x1F, INT1 = 0x30, BIT = 0x32, INT2 = 0x34, INT4 = 0x38, DATETIM4 = 0x3A, FLT4 = 0x3B,
            MONEY = 0x3C, DATETIME = 0x3D, FLT8 = 0x3E, MONEY4 = 0x7A, INT8 = 0x7F,
            GUID = 0x24, INTN = 0x26, BITN = 0x68, DECIMALN = 0x6A, NUMERICN = 0x6C, FLTN = 0x6D, MONEYN = 0x6E, DATETIMN = 0x6F,
            DATEN = 0x28, TIMEN = 0x29, DATETIME2N = 0x2A, DATETIMEOFFSETN = 0x2B,
            BIGVARBIN = 0xA5, BIGVARCHR = 0xA7, BIGBINARY = 0xAD, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF, XML = 0xF1,
            TEXT = 0x23, IMAGE = 0x22, NTEXT = 0x63;

        // Latin1_General_CI_AS (LCID 1033), the collation announced at login.
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1), Epoch1 = new DateTime(1, 1, 1);
        static Encoding ansi;
        static Encoding Ansi
        {
            get
            {
                if (ansi == null)
                {
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    ansi = Encoding.GetEncoding(1252);
                }
                return ansi;
            }
        }

        public byte Code;
        public int MaxLen;          // byte/ushort/int max length from TYPE_INFO (0xFFFF = MAX for ushort types)
        public byte Precision, Scale;
        public byte[] Collation = DefaultCollation;
        public byte XmlSchemaPresent;
        public string XmlDb, XmlOwner, XmlCollection;

        bool IsUShortLen => Code == BIGVARBIN || Code == BIGVARCHR || Code == BIGBINARY || Code == BIGCHAR || Code == NVARCHAR || Code == NCHAR;
        bool IsPlp => Code == XML || (IsUShortLen && MaxLen == 0xFFFF);
        bool IsUnicode => Code == NVARCHAR || Code == NCHAR || Code == NTEXT || Code == XML;
        bool IsBinary => Code == BIGVARBIN || Code == BIGBINARY || Code == IMAGE;

        /// <summary>True for the character types (their values go to PostgreSQL as untyped literals).</summary>
        public bool IsText => Code == BIGVARCHR || Code == BIGCHAR || Code == NVARCHAR || Code == NCHAR || Code == XML || Code == TEXT || Code == NTEXT;

        public static TdsType Read(TdsReader r)
        {
            var t = new TdsType { Code = r.Byte() };
            switch (t.Code)
            {
                case NULLTYPE: case INT1: case BIT: case INT2: case INT4: case DATETIM4: case FLT4: case MONEY:
                case DATETIME: case FLT8: case MONEY4: case INT8: case DATEN:
                    break;
                case GUID: case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN:
                    t.MaxLen = r.Byte();
                    break;
                case DECIMALN: case NUMERICN:
                    t.MaxLen = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte();
                    break;
                case TIMEN: case DATETIME2N: case DATETIMEOFFSETN:
                    t.Scale = r.Byte();
                    break;
                case BIGVARBIN: case BIGBINARY:
                    t.MaxLen = r.UShort();
                    break;
                case BIGVARCHR: case BIGCHAR: case NVARCHAR: case NCHAR:
                    t.MaxLen = r.UShort(); t.Collation = r.Bytes(5);
                    break;
                case TEXT: case NTEXT:
                    t.MaxLen = r.Int(); t.Collation = r.Bytes(5);
                    break;
                case IMAGE:
                    t.MaxLen = r.Int();
                    break;
                case XML:
                    t.XmlSchemaPresent = r.Byte();
                    if (t.XmlSchemaPresent != 0) { t.XmlDb = r.BVarChar(); t.XmlOwner = r.BVarChar(); t.XmlCollection = r.UsVarChar(); }
                    break;
                default:
                    // Type codes outside the cases above, such as sql_variant, CLR user-defined
                    // types and table-valued parameters, end here with an SqlError, whereas SQL
                    // Server accepts them as parameter types.
                    throw new SqlError(8016, 16, string.Format("The stand-in does not support the TDS data type 0x{0:X2}.", t.Code));
            }
            return t;
        }

        /// <summary>Reads one value of this type (parameter data); SQL NULL comes back as DBNull.</summary>
        public object ReadValue(TdsReader r)
        {
            switch (Code)
            {
                case NULLTYPE: return DBNull.Value;
                case INT1: return r.Byte();
                case BIT: return r.Byte() != 0;
                case INT2: return (short)r.UShort();
                case INT4: return r.Int();
                case INT8: return r.Long();
                case FLT4: return BitConverter.ToSingle(r.Bytes(4), 0);
                case FLT8: return BitConverter.ToDouble(r.Bytes(8), 0);
                case MONEY: case MONEY4: case DATETIME: case DATETIM4:
                    return Fixed(r, Code == MONEY || Code == DATETIME ? 8 : 4);
                case TEXT: case NTEXT: case IMAGE:
                    {
                        int len = r.Int();
                        if (len == -1) return DBNull.Value;
                        return Decode(r.Bytes(len));
                    }
            }
            if (IsPlp)
            {
                ulong total = r.ULong();
                if (total == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                for (uint chunk = r.UInt(); chunk != 0; chunk = r.UInt()) ms.Write(r.Bytes((int)chunk), 0, (int)chunk);
                return Decode(ms.ToArray());
            }
            if (IsUShortLen)
            {
                int len = r.UShort();
                if (len == 0xFFFF) return DBNull.Value;
                return Decode(r.Bytes(len));
            }
            int n = r.Byte();
            if (n == 0) return DBNull.Value;
            return Fixed(r, n);
        }

        object Fixed(TdsReader r, int n)
        {
            if (Code == INTN) return n switch { 1 => (short)r.Byte(), 2 => (short)r.UShort(), 4 => (object)r.Int(), _ => r.Long() };
            if (Code == FLTN) return n == 4 ? BitConverter.ToSingle(r.Bytes(4), 0) : (object)BitConverter.ToDouble(r.Bytes(8), 0);
            if (Code == MONEYN || Code == MONEY || Code == MONEY4)
            {
                if (n == 4) return r.Int() / 10000m;
                long hi = r.Int(); long lo = r.UInt();
                return ((hi << 32) | lo) / 10000m;
            }
            if (Code == DATETIMN || Code == DATETIME || Code == DATETIM4)
            {
                if (n == 4) { int days = r.UShort(); int mins = r.UShort(); return Epoch1900.AddDays(days).AddMinutes(mins); }
                int d = r.Int(); uint ticks = r.UInt();
                return Epoch1900.AddDays(d).AddMilliseconds(Math.Round(ticks * 10.0 / 3.0));
            }
            switch (Code)
            {
                case BITN: return r.Byte() != 0;
                case GUID: return new Guid(r.Bytes(16));
                case DECIMALN: case NUMERICN:
                    {
                        bool positive = r.Byte() == 1;
                        var mag = new BigInteger(r.Bytes(n - 1), isUnsigned: true);
                        // The cast to decimal throws OverflowException once the magnitude exceeds
                        // the range of System.Decimal (about 7.9e28), so decimal and numeric
                        // values with more than about 28 significant digits fail here, while SQL
                        // Server holds them up to precision 38.
                        decimal v = (decimal)mag;
                        for (int i = 0; i < Scale; i++) v /= 10;
                        return positive ? v : -v;
                    }
                case DATEN: return Epoch1.AddDays(ReadUInt(r, 3));
                case TIMEN: return TimeSpan.FromTicks(ReadUInt(r, n) * TickFactor(Scale));
                case DATETIME2N:
                    {
                        long time = ReadUInt(r, n - 3) * TickFactor(Scale);
                        return Epoch1.AddDays(ReadUInt(r, 3)).AddTicks(time);
                    }
                case DATETIMEOFFSETN:
                    {
                        long time = ReadUInt(r, n - 5) * TickFactor(Scale);
                        var utc = Epoch1.AddDays(ReadUInt(r, 3)).AddTicks(time);
                        short offset = (short)r.UShort();
                        return new DateTimeOffset(utc.AddMinutes(offset), TimeSpan.FromMinutes(offset));
                    }
            }
            throw new SqlError(8016, 16, string.Format("The stand-in cannot read values of TDS type 0x{0:X2}.", Code));
        }

        static long ReadUInt(TdsReader r, int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)r.Byte() << (8 * i); return v; }
        static void WriteUInt(TdsWriter w, long v, int n) { for (int i = 0; i < n; i++) w.Byte((byte)(v >> (8 * i))); }
        static long TickFactor(int scale) { long f = 1; for (int i = scale; i < 7; i++) f *= 10; return f; }
        static int TimeLen(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

        object Decode(byte[] b)
        {
            if (IsBinary) return b;
            if (IsUnicode)
            {
                int start = b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE ? 2 : 0;   // XML may carry a BOM
                return Encoding.Unicode.GetString(b, start, b.Length - start);
            }
            return Ansi.GetString(b);
        }

        /// <summary>The column type used for a value PostgreSQL returns with the given CLR type.</summary>
        public static TdsType ForClr(Type t, string pgTypeName, int decimalScale)
        {
            if (t == typeof(int)) return new TdsType { Code = INTN, MaxLen = 4 };
            if (t == typeof(long) || t == typeof(uint)) return new TdsType { Code = INTN, MaxLen = 8 };
            if (t == typeof(short) || t == typeof(byte) || t == typeof(sbyte)) return new TdsType { Code = INTN, MaxLen = 2 };
            if (t == typeof(bool)) return new TdsType { Code = BITN, MaxLen = 1 };
            if (t == typeof(double)) return new TdsType { Code = FLTN, MaxLen = 8 };
            if (t == typeof(float)) return new TdsType { Code = FLTN, MaxLen = 4 };
            if (t == typeof(decimal)) return new TdsType { Code = DECIMALN, MaxLen = 17, Precision = 38, Scale = (byte)decimalScale };
            if (t == typeof(DateTime)) return pgTypeName == "date" ? new TdsType { Code = DATEN } : new TdsType { Code = DATETIME2N, Scale = 7 };
            if (t == typeof(DateTimeOffset)) return new TdsType { Code = DATETIMEOFFSETN, Scale = 7 };
            if (t == typeof(TimeSpan)) return new TdsType { Code = TIMEN, Scale = 7 };
            if (t == typeof(Guid)) return new TdsType { Code = GUID, MaxLen = 16 };
            if (t == typeof(byte[])) return new TdsType { Code = BIGVARBIN, MaxLen = 0xFFFF };
            return new TdsType { Code = NVARCHAR, MaxLen = 0xFFFF };
        }

        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Code);
            switch (Code)
            {
                case GUID: case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN:
                    w.Byte((byte)MaxLen); break;
                case DECIMALN: case NUMERICN:
                    w.Byte((byte)MaxLen); w.Byte(Precision); w.Byte(Scale); break;
                case TIMEN: case DATETIME2N: case DATETIMEOFFSETN:
                    w.Byte(Scale); break;
                case BIGVARBIN: case BIGBINARY:
                    w.UShort(MaxLen); break;
                case BIGVARCHR: case BIGCHAR: case NVARCHAR: case NCHAR:
                    w.UShort(MaxLen); w.Bytes(Collation); break;
                case TEXT: case NTEXT:
                    w.Int(MaxLen); w.Bytes(Collation); break;
                case IMAGE:
                    w.Int(MaxLen); break;
                case XML:
                    w.Byte(XmlSchemaPresent);
                    if (XmlSchemaPresent != 0) { w.BVarChar(XmlDb); w.BVarChar(XmlOwner); w.UsVarChar(XmlCollection); }
                    break;
            }
        }

        /// <summary>Writes one value (ROW / RETURNVALUE data) of this type, converting the CLR value as needed.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            var inv = CultureInfo.InvariantCulture;
            switch (Code)
            {
                case INT1: w.Byte(Convert.ToByte(isNull ? 0 : v, inv)); return;
                case BIT: w.Byte((byte)(!isNull && Convert.ToBoolean(v, inv) ? 1 : 0)); return;
                case INT2: w.UShort(Convert.ToInt16(isNull ? 0 : v, inv)); return;
                case INT4: w.Int(Convert.ToInt32(isNull ? 0 : v, inv)); return;
                case INT8: w.Long(Convert.ToInt64(isNull ? 0 : v, inv)); return;
                case FLT4: w.Bytes(BitConverter.GetBytes(Convert.ToSingle(isNull ? 0 : v, inv))); return;
                case FLT8: w.Bytes(BitConverter.GetBytes(Convert.ToDouble(isNull ? 0 : v, inv))); return;
                case DATETIME: WriteDateTime(w, isNull ? Epoch1900 : ToDateTime(v)); return;
            }
            if (IsPlp || Code == TEXT || Code == NTEXT || Code == IMAGE)
            {
                if (isNull) { if (IsPlp) w.ULong(ulong.MaxValue); else w.Int(-1); return; }
                byte[] data = Encode(v);
                if (!IsPlp) { w.Int(data.Length); w.Bytes(data); return; }
                w.ULong((ulong)data.Length);
                if (data.Length > 0) { w.UInt((uint)data.Length); w.Bytes(data); }
                w.UInt(0);
                return;
            }
            if (IsUShortLen)
            {
                if (isNull) { w.UShort(0xFFFF); return; }
                byte[] data = Encode(v);
                int len = Math.Min(data.Length, MaxLen);
                if (IsUnicode) len &= ~1;
                w.UShort(len); w.Bytes(len == data.Length ? data : data.AsSpan(0, len).ToArray());
                return;
            }
            if (isNull) { w.Byte(0); return; }
            switch (Code)
            {
                case INTN:
                    w.Byte((byte)MaxLen);
                    if (MaxLen == 1) w.Byte(Convert.ToByte(v, inv));
                    else if (MaxLen == 2) w.UShort(Convert.ToInt16(v, inv));
                    else if (MaxLen == 4) w.Int(Convert.ToInt32(v, inv));
                    else w.Long(Convert.ToInt64(v, inv));
                    return;
                case BITN: w.Byte(1); w.Byte((byte)(ToBool(v) ? 1 : 0)); return;
                case FLTN:
                    w.Byte((byte)MaxLen);
                    if (MaxLen == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v, inv)));
                    else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v, inv)));
                    return;
                case MONEYN:
                    {
                        long scaled = (long)Math.Round(Convert.ToDecimal(v, inv) * 10000m);
                        w.Byte((byte)MaxLen);
                        if (MaxLen == 4) w.Int((int)scaled); else { w.Int((int)(scaled >> 32)); w.UInt((uint)scaled); }
                        return;
                    }
                case DATETIMN:
                    {
                        var d = ToDateTime(v);
                        w.Byte((byte)MaxLen);
                        if (MaxLen == 4)
                        {
                            var sd = d.AddSeconds(30);
                            w.UShort((sd.Date - Epoch1900).Days); w.UShort((int)sd.TimeOfDay.TotalMinutes);
                        }
                        else WriteDateTime(w, d);
                        return;
                    }
                case GUID:
                    w.Byte(16); w.Bytes(v is Guid g ? g.ToByteArray() : Guid.Parse(Convert.ToString(v, inv)).ToByteArray());
                    return;
                case DECIMALN: case NUMERICN:
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v, inv), Scale, MidpointRounding.AwayFromZero);
                        var mag = new BigInteger(Math.Abs(d) * Pow10(Scale));
                        byte[] bytes = mag.ToByteArray(isUnsigned: true);
                        int n = MaxLen - 1;
                        w.Byte((byte)MaxLen); w.Byte((byte)(d < 0 ? 0 : 1));
                        for (int i = 0; i < n; i++) w.Byte(i < bytes.Length ? bytes[i] : (byte)0);
                        return;
                    }
                case DATEN:
                    w.Byte(3); WriteUInt(w, (ToDateTime(v).Date - Epoch1).Days, 3);
                    return;
                case TIMEN:
                    {
                        TimeSpan ts = v is TimeSpan t ? t : ToDateTime(v).TimeOfDay;
                        int len = TimeLen(Scale);
                        w.Byte((byte)len); WriteUInt(w, ts.Ticks / TickFactor(Scale), len);
                        return;
                    }
                case DATETIME2N:
                    {
                        var d = ToDateTime(v);
                        int len = TimeLen(Scale);
                        w.Byte((byte)(len + 3)); WriteUInt(w, d.TimeOfDay.Ticks / TickFactor(Scale), len); WriteUInt(w, (d.Date - Epoch1).Days, 3);
                        return;
                    }
                case DATETIMEOFFSETN:
                    {
                        var dto = v is DateTimeOffset o ? o : new DateTimeOffset(DateTime.SpecifyKind(ToDateTime(v), DateTimeKind.Utc));
                        var utc = dto.UtcDateTime;
                        int len = TimeLen(Scale);
                        w.Byte((byte)(len + 5)); WriteUInt(w, utc.TimeOfDay.Ticks / TickFactor(Scale), len); WriteUInt(w, (utc.Date - Epoch1).Days, 3);
                        w.UShort((short)dto.Offset.TotalMinutes);
                        return;
                    }
            }
            // Non-null values of the fixed-length types MONEY, MONEY4 and DATETIM4 reach this
            // throw, because the switches above have no case for them, while SQL Server sends
            // values of all three types.
            throw new SqlError(8016, 16, string.Format("The stand-in cannot write values of TDS type 0x{0:X2}.", Code));
        }

        static decimal Pow10(int n) { decimal p = 1; for (int i = 0; i < n; i++) p *= 10; return p; }

        static void WriteDateTime(TdsWriter w, DateTime d)
        {
            int days = (d.Date - Epoch1900).Days;
            long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
            if (ticks >= 300L * 86400) { days++; ticks = 0; }
            w.Int(days); w.UInt((uint)ticks);
        }

        static bool ToBool(object v)
        {
            if (v is string s) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        static DateTime ToDateTime(object v)
        {
            if (v is DateTime d) return d;
            if (v is DateTimeOffset o) return o.UtcDateTime;
            return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        byte[] Encode(object v)
        {
            if (v is byte[] b) return IsBinary ? b : (IsUnicode ? Encoding.Unicode : Ansi).GetBytes(Convert.ToBase64String(b));
            string s = Text(v);
            if (IsBinary) return Encoding.UTF8.GetBytes(s);
            return (IsUnicode ? Encoding.Unicode : Ansi).GetBytes(s);
        }

        /// <summary>Text form of a value as SQL Server would convert it to (n)varchar.</summary>
        public static string Text(object v)
        {
            switch (v)
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>An error sent to the client as an ERROR token (number, class, message).</summary>
    sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public SqlError(int number, byte cls, string message) : base(message) { Number = number; Class = cls; }
    }

    /// <summary>One parameter of an RPC request.</summary>
    sealed class RpcParam
    {
        public string Name;          // as sent, with '@' (may be empty for positional parameters)
        public bool IsOutput;        // fByRefValue
        public bool IsDefault;       // fDefaultValue: the client sent DEFAULT (a C# null value)
        public TdsType Type;
        public object Value;         // DBNull for NULL
        public int Ordinal;

        public string Key => Name.TrimStart('@').ToLowerInvariant();
    }

    /// <summary>One result set to send: column names, their TDS types and the rows.</summary>
    sealed class ResultSet
    {
        public string[] Names;
        public TdsType[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>What a call produced: result sets, output values by lower-case name, and rows affected (-1: none).</summary>
    sealed class CallResult
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public Dictionary<string, object> Outputs = new Dictionary<string, object>();
        public long RowCount = -1;
    }
}
