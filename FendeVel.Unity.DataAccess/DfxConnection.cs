namespace FendeVel.Unity.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// A connection in ADO style over an IDFConnection, as the admin part uses it.
    /// </summary>
    public class DfxConnection
    {
        IDFConnection mConnection;

        public DfxConnection()
        {
            ConnectionString = string.Empty;
            LastError = string.Empty;
            DataSourceType = DataSourceTypes.Null;
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// The type of data source the connection is opened through.
        /// </summary>
        public DataSourceTypes DataSourceType { get; set; }

        public bool IsOpen
        {
            get { return mConnection != null && mConnection.IsConnected; }
        }

        public string LastError { get; private set; }

        /// <summary>
        /// Raised with the engine's message when a statement or query fails.
        /// </summary>
        public event EventHandler<DacInfoMessageEventArgs> InfoMessage;

        internal IDFConnection Connection
        {
            get { return mConnection; }
        }

        /// <summary>
        /// On failure the connection stays closed and LastError holds the engine's message.
        /// </summary>
        public void Open(IntPtr parentHwnd)
        {
            Close();
            IDFDataSource dataSource = IxroRel.GetDataSource(DataSourceType);
            mConnection = dataSource.Connect(ConnectionString, parentHwnd);
            LastError = (mConnection == null) ? dataSource.GetErrorMessage() : string.Empty;
        }

        public void Close()
        {
            IDisposable disposable = mConnection as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            mConnection = null;
        }

        /// <summary>
        /// Puts alterConnect in place of the current connection; false when it is null.
        /// </summary>
        public bool SwapConnection(IDFConnection alterConnect)
        {
            if (alterConnect == null)
            {
                return false;
            }
            Close();
            mConnection = alterConnect;
            ConnectionString = alterConnect.GetConnectString();
            LastError = string.Empty;
            return true;
        }

        /// <summary>
        /// Records a failure and tells the InfoMessage listeners.
        /// </summary>
        internal void Fail(string message)
        {
            LastError = message;
            EventHandler<DacInfoMessageEventArgs> handler = InfoMessage;
            if (handler != null)
            {
                handler(this, new DacInfoMessageEventArgs(message));
            }
        }

        /// <summary>
        /// The rows of sql in a table named tableName; throws DacException when the query fails.
        /// </summary>
        public static DataTable GetDataTable(DfxConnection connection, string sql, string tableName)
        {
            if (connection == null || !connection.IsOpen)
            {
                throw new DacException("The connection is not open.");
            }
            IDFDacCursor cursor = connection.mConnection.Select(sql);
            if (cursor == null)
            {
                string message = connection.mConnection.GetErrorMessage();
                connection.Fail(message);
                throw new DacException(message);
            }
            try
            {
                DataTable table = new DataTable(tableName);
                if (!Load(cursor, table))
                {
                    connection.Fail(cursor.GetErrorMessage());
                    throw new DacException(cursor.GetErrorMessage());
                }
                return table;
            }
            finally
            {
                ((IDisposable)cursor).Dispose();
            }
        }

        /// <summary>
        /// Copies the cursor's rows into table, with a column per cursor column: Integer as int,
        /// Real as double, Boolean as bool, Date as DateTime, and the rest as text, where NULL
        /// text becomes an empty string. False when reading a row fails.
        /// </summary>
        internal static bool Load(IDFDacCursor cursor, DataTable table)
        {
            List<object[]> rows = new List<object[]>();
            int count = cursor.GetColumnCount();
            CursorNextTypes next;
            while ((next = cursor.Next()) == CursorNextTypes.Success)
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    row[i] = cursor.IsNull(i) ? null : cursor.GetValue(i);
                }
                rows.Add(row);
            }
            if (next == CursorNextTypes.Failure)
            {
                return false;
            }

            Type[] types = new Type[count];
            for (int i = 0; i < count; i++)
            {
                switch (cursor.GetDFDataType(i))
                {
                    case DFDataTypes.Integer: types[i] = typeof(int); break;
                    case DFDataTypes.Real: types[i] = typeof(double); break;
                    case DFDataTypes.Boolean: types[i] = typeof(bool); break;
                    case DFDataTypes.Date: types[i] = typeof(DateTime); break;
                    default: types[i] = typeof(string); break;
                }
                string name = cursor.GetName(i);
                for (int n = 1; table.Columns.Contains(name); n++)
                {
                    name = cursor.GetName(i) + n;
                }
                if (!table.Columns.Contains(name))
                {
                    table.Columns.Add(name, types[i]);
                }
            }
            foreach (object[] row in rows)
            {
                for (int i = 0; i < count; i++)
                {
                    if (row[i] == null)
                    {
                        row[i] = types[i] == typeof(string) ? (object)string.Empty : DBNull.Value;
                    }
                    else if (types[i] == typeof(int))
                    {
                        row[i] = Convert.ToInt32(row[i]);
                    }
                    else if (types[i] == typeof(string))
                    {
                        row[i] = Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                table.Rows.Add(row);
            }
            return true;
        }
    }

    /// <summary>
    /// Runs a statement on a DfxConnection.
    /// </summary>
    public class DfxCommand : IDisposable
    {
        public string CommandText { get; set; }

        public DfxConnection Connection { get; set; }

        /// <summary>
        /// Rows changed, or -1 when the statement fails; the connection's LastError then tells why.
        /// </summary>
        public int ExecuteNonQuery()
        {
            if (Connection == null || !Connection.IsOpen)
            {
                throw new DacException("The connection is not open.");
            }
            int rows;
            if (!Connection.Connection.Execute(CommandText, out rows))
            {
                Connection.Fail(Connection.Connection.GetErrorMessage());
                return -1;
            }
            return rows;
        }

        public void Dispose()
        {
            Connection = null;
        }
    }

    /// <summary>
    /// Fills a DataSet table from a DfxCommand's query.
    /// </summary>
    public class DfxDataAdapter
    {
        public DfxCommand DfxCommand { get; set; }

        public string TableName { get; set; }

        /// <summary>
        /// Rows added to the table TableName of dataSet. When the query fails, the connection's
        /// InfoMessage is raised and no rows are added.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            DataTable table;
            try
            {
                table = DfxConnection.GetDataTable(DfxCommand.Connection, DfxCommand.CommandText, TableName);
            }
            catch (DacException)
            {
                return 0;
            }
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }

    public class DacException : Exception
    {
        public DacException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The message of an engine notice; empty until one arrives.
    /// </summary>
    public class DacInfoMessageEventArgs : EventArgs
    {
        public DacInfoMessageEventArgs()
        {
            Init();
        }

        public DacInfoMessageEventArgs(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; private set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Message); }
        }

        public void Init()
        {
            Message = string.Empty;
        }

        public void Assign(DacInfoMessageEventArgs args)
        {
            Message = args.Message;
        }
    }
}
