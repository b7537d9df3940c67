// Part of the SQL Server Compact stand-in (see SqlCeConnection.cs): commands, parameters,
// readers, the data adapter and TableDirect result sets, over Mono.Data.Sqlite.
using System.Collections.Generic;
using System.Data.SqlTypes;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions { None = 0, Updatable = 1, Scrollable = 2 }

    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Names match without regard to case; the leading '@' is part of the name.</summary>
    public sealed class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName, value);
            items.Add(parameter);
            return parameter;
        }

        public SqlCeParameter Add(string parameterName, object value)
        {
            return AddWithValue(parameterName, value);
        }

        public SqlCeParameter this[string parameterName]
        {
            get
            {
                SqlCeParameter parameter = Find(parameterName);
                if (parameter == null)
                    throw new IndexOutOfRangeException("The parameter is not found: " + parameterName);
                return parameter;
            }
        }

        internal SqlCeParameter Find(string name)
        {
            return items.Find(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            CommandType = CommandType.Text;
        }

        /// <summary>
        /// The transaction argument is ignored here, unlike SQL Server Compact, which sets it as
        /// the command's Transaction; Prepare instead enlists in whatever transaction the
        /// connection has open when the command runs.
        /// </summary>
        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        internal SqlCeConnection Connection { get; set; }
        public SqlCeParameterCollection Parameters { get { return parameters; } }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
                return command.ExecuteNonQuery();
        }

        /// <summary>The first column of the first row, or null when there is no row.</summary>
        public object ExecuteScalar()
        {
            using (SqlCeDataReader reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public SqlCeDataReader ExecuteReader()
        {
            SqliteCommand command = Prepare();
            return new SqlCeDataReader(command, command.ExecuteReader());
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            // The options argument is ignored and CommandText is always taken as a table name,
            // unlike SQL Server Compact, which honors ResultSetOptions and can also open a result
            // set over a query.
            return new SqlCeResultSet(Connection, CommandText.Trim());
        }

        /// <summary>
        /// An empty body here, unlike SQL Server Compact, where Dispose releases the command; in
        /// this stub each SQLite command is made per call by Prepare and freed by that call or by
        /// its reader.
        /// </summary>
        public void Dispose()
        {
        }

        private SqliteCommand Prepare()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            string text = CommandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText.Trim() + "]" : CommandText;
            List<string> names = new List<string>();
            SqliteCommand command = new SqliteCommand(SqlCeValues.Translate(text, names), Connection.Inner);
            if (Connection.ActiveTransaction != null)
                command.Transaction = Connection.ActiveTransaction.Inner;
            foreach (string name in names)
            {
                SqlCeParameter parameter = parameters.Find(name);
                if (parameter == null)
                {
                    command.Dispose();
                    throw new InvalidOperationException("A parameter is missing. [ Parameter name = " + name + " ]");
                }
                command.Parameters.Add(new SqliteParameter(name, SqlCeValues.ToDb(parameter.Value)));
            }
            return command;
        }
    }

    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader inner;
        private readonly Type[] types;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader inner)
        {
            this.command = command;
            this.inner = inner;
            types = new Type[inner.FieldCount];
            for (int i = 0; i < types.Length; i++)
                types[i] = SqlCeValues.TypeOf(inner.GetDataTypeName(i));
        }

        internal int FieldCount { get { return types.Length; } }

        public bool Read() { return inner.Read(); }

        public void Close()
        {
            inner.Close();
            command.Dispose();
        }

        public void Dispose() { Close(); }

        internal string GetName(int ordinal) { return inner.GetName(ordinal); }

        /// <summary>The column's type as declared, or object for an expression.</summary>
        internal Type GetFieldType(int ordinal) { return types[ordinal] ?? typeof(object); }

        internal int GetOrdinal(string name)
        {
            for (int i = 0; i < types.Length; i++)
                if (string.Equals(inner.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new IndexOutOfRangeException(name);
        }

        public object GetValue(int ordinal)
        {
            return SqlCeValues.FromDb(inner.IsDBNull(ordinal) ? DBNull.Value : inner.GetValue(ordinal), types[ordinal]);
        }

        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
        public string GetString(int ordinal) { return (string)GetValue(ordinal); }
        public int GetInt32(int ordinal) { return (int)GetValue(ordinal); }
        public short GetInt16(int ordinal) { return (short)GetValue(ordinal); }
        public Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
        public bool GetBoolean(int ordinal) { return (bool)GetValue(ordinal); }
        public DateTime GetDateTime(int ordinal) { return (DateTime)GetValue(ordinal); }

        public SqlDouble GetSqlDouble(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is DBNull ? SqlDouble.Null : new SqlDouble(Convert.ToDouble(value));
        }
    }

    public sealed class SqlCeDataAdapter : IDisposable
    {
        private readonly SqlCeCommand select;

        public SqlCeDataAdapter(SqlCeCommand selectCommand) { select = selectCommand; }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
            : this(new SqlCeCommand(selectCommandText, connection)) { }

        /// <summary>Opens the connection if it is closed, and leaves it as it found it.</summary>
        public int Fill(DataTable dataTable)
        {
            bool opened = select.Connection.State != ConnectionState.Open;
            if (opened) select.Connection.Open();
            int rows = 0;
            try
            {
                using (SqlCeDataReader reader = select.ExecuteReader())
                {
                    int[] columns = new int[reader.FieldCount];
                    for (int i = 0; i < columns.Length; i++)
                    {
                        string name = reader.GetName(i);
                        if (!dataTable.Columns.Contains(name))
                            dataTable.Columns.Add(name, reader.GetFieldType(i));
                        columns[i] = dataTable.Columns.IndexOf(name);
                    }
                    while (reader.Read())
                    {
                        DataRow row = dataTable.NewRow();
                        for (int i = 0; i < columns.Length; i++)
                            row[columns[i]] = reader.GetValue(i);
                        dataTable.Rows.Add(row);
                        rows++;
                    }
                }
                dataTable.AcceptChanges();
            }
            finally
            {
                if (opened) select.Connection.Close();
            }
            return rows;
        }

        public void Dispose() { }
    }

    public sealed class SqlCeUpdatableRecord
    {
        internal readonly object[] Values;

        internal SqlCeUpdatableRecord(int fieldCount) { Values = new object[fieldCount]; }

        public void SetValue(int ordinal, object value) { Values[ordinal] = value; }
    }

    /// <summary>A TableDirect result set: records are set by ordinal in the table's column order.</summary>
    public sealed class SqlCeResultSet : IDisposable
    {
        private readonly SqlCeConnection connection;
        private readonly string table;
        private readonly List<string> columns = new List<string>();

        internal SqlCeResultSet(SqlCeConnection connection, string table)
        {
            this.connection = connection;
            this.table = table;
            using (SqliteCommand info = new SqliteCommand("PRAGMA table_info([" + table + "])", connection.Inner))
            using (SqliteDataReader reader = info.ExecuteReader())
                while (reader.Read())
                    columns.Add(reader.GetString(1));
            if (columns.Count == 0)
                throw new InvalidOperationException("The specified table does not exist. [ " + table + " ]");
        }

        public SqlCeUpdatableRecord CreateRecord() { return new SqlCeUpdatableRecord(columns.Count); }

        public void Insert(SqlCeUpdatableRecord record)
        {
            List<string> names = new List<string>(), parameters = new List<string>();
            SqlCeCommand insert = new SqlCeCommand("", connection);
            for (int i = 0; i < columns.Count; i++)
            {
                if (record.Values[i] == null) continue;
                names.Add(columns[i]);
                parameters.Add("@p" + i);
                insert.Parameters.AddWithValue("@p" + i, record.Values[i]);
            }
            insert.CommandText = "INSERT INTO [" + table + "] ([" + string.Join("], [", names) + "]) VALUES (" + string.Join(", ", parameters) + ")";
            insert.ExecuteNonQuery();
        }

        public void Dispose() { }
    }
}
