// Stand-in for the native data access engine (DACAPI): prepared statements, statement generation
// and bulk load.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DacEngine
{
    /// <summary>
    /// A statement with '?' markers. Parameters count from 1; with bulk rows, each row holds its
    /// own values and Execute runs the statement once per row.
    /// </summary>
    public class EngineStatement
    {
        private readonly EngineConnection mConnection;
        private readonly List<object[]> mRows = new List<object[]>();

        public EngineStatement(EngineConnection connection, string sql, int bulkRows)
        {
            mConnection = connection;
            Sql = sql;
            int count;
            SqliteDriver.NumberMarkers(sql, out count);
            ParamTypes = new int[count];
            ParamLengths = new int[count];
            for (int i = 0; i < Math.Max(bulkRows, 1); i++)
            {
                mRows.Add(new object[count]);
            }
            Error = string.Empty;
        }

        public string Sql { get; private set; }

        public int[] ParamTypes { get; private set; }

        public int[] ParamLengths { get; private set; }

        private string mError;

        /// <summary>
        /// The last failure; a statement made by a generator hands each failure on to it.
        /// </summary>
        public string Error
        {
            get { return mError; }
            set { mError = value; if (Owner != null && value.Length > 0) Owner.Error = value; }
        }

        public EngineStmtGen Owner { get; set; }

        private bool InRange(int row, int param)
        {
            if (row < 0 || row >= mRows.Count || param < 1 || param > ParamTypes.Length)
            {
                Error = string.Format("Parameter {0} of row {1} is out of range.", param, row);
                return false;
            }
            return true;
        }

        public bool SetParameterInfo(int param, int type, int length)
        {
            if (!InRange(0, param))
            {
                return false;
            }
            ParamTypes[param - 1] = type;
            ParamLengths[param - 1] = length;
            return true;
        }

        public bool SetParameter(int row, int param, object value)
        {
            if (!InRange(row, param))
            {
                return false;
            }
            mRows[row][param - 1] = value;
            return true;
        }

        /// <summary>
        /// Rows changed over all bulk rows, or -1 when one fails; the rows before it stay.
        /// </summary>
        public int Execute()
        {
            int total = 0;
            foreach (object[] row in mRows)
            {
                int n = mConnection.Execute(Sql, row);
                if (n < 0)
                {
                    Error = mConnection.Error;
                    return -1;
                }
                total += n;
            }
            return total;
        }

        public EngineCursor Select()
        {
            EngineCursor cursor = mConnection.Select(Sql, mRows[0]);
            Error = cursor == null ? mConnection.Error : string.Empty;
            return cursor;
        }

        /// <summary>
        /// One row per result column: COLUMN_NAME, DATA_TYPE (engine type code) and TYPE_NAME.
        /// </summary>
        public EngineCursor ColSpec()
        {
            string[] spec = mConnection.ColumnSpec(Sql);
            if (spec == null)
            {
                Error = mConnection.Error;
                return null;
            }
            List<object[]> rows = new List<object[]>();
            for (int i = 0; i < spec.Length; i += 2)
            {
                rows.Add(new object[] { spec[i], (long)EngineCursor.TypeOfDeclared(spec[i + 1]), spec[i + 1] });
            }
            return new EngineCursor(new[] { "COLUMN_NAME", "DATA_TYPE", "TYPE_NAME" }, new[] { 4, 2, 4 }, rows);
        }
    }

    /// <summary>
    /// Builds a SELECT, INSERT, UPDATE or DELETE on one table from field and filter names. Field
    /// parameters come first in the statement, then filter parameters.
    /// </summary>
    public class EngineStmtGen
    {
        private readonly EngineConnection mConnection;
        private readonly int mType;
        private readonly string mTable;
        private readonly List<string> mFields = new List<string>();
        private readonly List<string> mFilters = new List<string>();
        private int mBulkRow;

        public EngineStmtGen(EngineConnection connection, int stmtType, string table, string schema)
        {
            mConnection = connection;
            mType = stmtType;
            mTable = (string.IsNullOrEmpty(schema) ? string.Empty : SqliteDriver.Quote(schema) + ".") + SqliteDriver.Quote(table);
            Error = string.Empty;
        }

        public string Error { get; set; }

        public EngineStatement Statement { get; private set; }

        /// <summary>
        /// The engine object that hands Statement out, made on first request.
        /// </summary>
        public IntPtr StatementObject { get; set; }

        public bool AddField(string name)
        {
            mFields.Add(name);
            return true;
        }

        public bool AddFilter(string name)
        {
            mFilters.Add(name);
            return true;
        }

        public string Sql
        {
            get
            {
                string where = mFilters.Count == 0 ? string.Empty
                    : " WHERE " + string.Join(" AND ", mFilters.Select(f => SqliteDriver.Quote(f) + " = ?"));
                switch (mType)
                {
                    case 0:
                        string list = mFields.Count == 0 ? "*" : string.Join(", ", mFields.Select(SqliteDriver.Quote));
                        return "SELECT " + list + " FROM " + mTable + where;
                    case 1:
                        return "INSERT INTO " + mTable + " (" + string.Join(", ", mFields.Select(SqliteDriver.Quote))
                            + ") VALUES (" + string.Join(", ", mFields.Select(f => "?")) + ")";
                    case 2:
                        return "UPDATE " + mTable + " SET " + string.Join(", ", mFields.Select(f => SqliteDriver.Quote(f) + " = ?")) + where;
                    default:
                        return "DELETE FROM " + mTable + where;
                }
            }
        }

        /// <summary>
        /// Only INSERT and UPDATE give their fields markers.
        /// </summary>
        private int FieldMarkers
        {
            get { return (mType == 1 || mType == 2) ? mFields.Count : 0; }
        }

        public bool Prepare(int bulkRows)
        {
            if (mType == 1 && mFields.Count == 0 || mType == 2 && mFields.Count == 0)
            {
                Error = "The statement needs at least one field.";
                return false;
            }
            Statement = new EngineStatement(mConnection, Sql, bulkRows) { Owner = this };
            mBulkRow = 0;
            return true;
        }

        public bool SetCurrentBulkRow(int row)
        {
            mBulkRow = row;
            return true;
        }

        private bool Prepared()
        {
            if (Statement == null)
            {
                Error = "The statement is not prepared.";
            }
            return Statement != null;
        }

        public bool SetField(int param, object value)
        {
            if (!Prepared())
            {
                return false;
            }
            if (param < 1 || param > FieldMarkers)
            {
                Error = "No field parameter " + param + ".";
                return false;
            }
            return Statement.SetParameter(mBulkRow, param, value);
        }

        public bool SetFilter(int param, object value)
        {
            if (!Prepared())
            {
                return false;
            }
            if (param < 1 || param > mFilters.Count)
            {
                Error = "No filter parameter " + param + ".";
                return false;
            }
            return Statement.SetParameter(mBulkRow, FieldMarkers + param, value);
        }
    }

    /// <summary>
    /// Buffers rows for an INSERT with '?' markers and writes them when the buffer is full or on
    /// Flush.
    /// </summary>
    public class EngineBulkLoad
    {
        private readonly EngineConnection mConnection;
        private readonly string mSql;
        private readonly int mBufferSize;
        private readonly List<object[]> mRows = new List<object[]>();
        private object[] mCurrent;

        public EngineBulkLoad(EngineConnection connection, string sql, int bufferSize)
        {
            mConnection = connection;
            mSql = sql;
            mBufferSize = Math.Max(bufferSize, 1);
            int count;
            SqliteDriver.NumberMarkers(sql, out count);
            ColumnCount = count;
            mCurrent = new object[count];
            Error = string.Empty;
        }

        public int ColumnCount { get; private set; }

        public string Error { get; set; }

        public bool SetValue(int column, object value)
        {
            if (column < 0 || column >= ColumnCount)
            {
                Error = "No column " + column + ".";
                return false;
            }
            mCurrent[column] = value;
            return true;
        }

        public bool AddRow(out int written)
        {
            mRows.Add(mCurrent);
            mCurrent = new object[ColumnCount];
            written = 0;
            return mRows.Count < mBufferSize || Flush(out written);
        }

        public bool Flush(out int written)
        {
            written = 0;
            foreach (object[] row in mRows)
            {
                int n = mConnection.Execute(mSql, row);
                if (n < 0)
                {
                    Error = mConnection.Error;
                    mRows.Clear();
                    return false;
                }
                written += n;
            }
            mRows.Clear();
            return true;
        }
    }
}
