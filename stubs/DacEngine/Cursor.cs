// Stand-in for the native data access engine (DACAPI): the cursor over a result set.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DacEngine
{
    /// <summary>
    /// Rows come from an enumerator, so a fault while reading a row shows as Failure from Next.
    /// Types use the engine's codes: 0 Unknown, 1 Boolean, 2 Integer, 3 Real, 4 String, 5 Date.
    /// </summary>
    public class EngineCursor : IDisposable
    {
        public const int Success = 0, EOF = 1, Failure = 2;

        private readonly IEnumerator<object[]> mRows;
        private readonly IDisposable mOwner;
        private object[] mRow;

        public EngineCursor(string[] names, int[] types, IEnumerable<object[]> rows, IDisposable owner = null)
        {
            Names = names;
            Types = types;
            mRows = rows.GetEnumerator();
            mOwner = owner;
            Error = string.Empty;
        }

        public string[] Names { get; private set; }

        public int[] Types { get; private set; }

        public string Error { get; private set; }

        /// <summary>
        /// Unmanaged values handed out by the cursor, freed with it.
        /// </summary>
        public List<IntPtr> Owned { get; } = new List<IntPtr>();

        public int Next()
        {
            try
            {
                if (mRows.MoveNext())
                {
                    mRow = mRows.Current;
                    return Success;
                }
                mRow = null;
                return EOF;
            }
            catch (Exception e)
            {
                mRow = null;
                Error = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// The value at column (from 0) of the current row, null for NULL.
        /// </summary>
        public object Value(int column)
        {
            if (mRow == null)
            {
                throw new InvalidOperationException("No current row.");
            }
            if (column < 0 || column >= mRow.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(column));
            }
            object value = mRow[column];
            return value is DBNull ? null : value;
        }

        public Type ClrType(int column)
        {
            switch (Types[column])
            {
                case 1: return typeof(bool);
                case 2: return typeof(long);
                case 3: return typeof(double);
                case 5: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        public string StringValue(int column)
        {
            object value = Value(column);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public DateTime DateValue(int column)
        {
            object value = Value(column);
            return value is DateTime dt ? dt : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public decimal DecimalValue(int column)
        {
            object value = Value(column);
            return value == null ? 0m : Convert.ToDecimal(value is string s ? decimal.Parse(s, CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            mRows.Dispose();
            mOwner?.Dispose();
        }

        /// <summary>
        /// Engine type code for a declared SQL type name, such as "VARCHAR(20)" or "INTEGER".
        /// </summary>
        public static int TypeOfDeclared(string declared)
        {
            string t = (declared ?? string.Empty).ToUpperInvariant();
            if (t.Contains("BOOL") || t == "BIT") return 1;
            if (t.Contains("INT")) return 2;
            if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB") || t.Contains("NUM") || t.Contains("DEC")) return 3;
            if (t.Contains("DATE") || t.Contains("TIME")) return 5;
            if (t.Contains("CHAR") || t.Contains("TEXT") || t.Contains("CLOB")) return 4;
            return t.Length == 0 ? 0 : 4;
        }

        /// <summary>
        /// Engine type code for a value, used when a column declares no type.
        /// </summary>
        public static int TypeOfValue(object value)
        {
            switch (value)
            {
                case bool _: return 1;
                case long _: case int _: case short _: case byte _: return 2;
                case double _: case float _: case decimal _: return 3;
                case DateTime _: return 5;
                case string _: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// Engine type code for an ODBC SQL type code; decimal digits of 0 make an exact numeric an
        /// Integer, and so does a length of up to 18 digits when it is given.
        /// </summary>
        public static int TypeOfSqlType(int sqlType, int length, int decDigits)
        {
            switch (sqlType)
            {
                case -7: return 1;                                  // BIT
                case -6: case -5: case 4: case 5: return 2;         // TINYINT, BIGINT, INTEGER, SMALLINT
                case 6: case 7: case 8: return 3;                   // FLOAT, REAL, DOUBLE
                case 2: case 3:                                     // NUMERIC, DECIMAL
                    return (decDigits == 0 && (length < 0 || length <= 18)) ? 2 : 3;
                case 1: case 12: case -1: case -8: case -9: case -10: return 4;
                case 9: case 10: case 11: case 91: case 92: case 93: return 5;
                default: return 0;
            }
        }
    }
}
