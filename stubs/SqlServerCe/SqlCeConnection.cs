// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which is Windows-only native
// code that no package registry serves. It keeps the members the suite calls and hands storage
// and SQL to SQLite through Mono.Data.Sqlite. The files are plain SQLite files ('Encrypt
// Database' is ignored); a file remembers a hash of the password it was created with in SQLite's
// user_version, and opening it with another password fails, as SQL Server Compact does.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly string database;
        private readonly string password;
        internal SqliteConnection Inner;
        internal SqlCeTransaction ActiveTransaction;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(DateAddFunction));
        }

        public SqlCeConnection(string connectionString)
        {
            database = DataSourceOf(connectionString);
            password = ValueOf(connectionString, "Password");
        }

        /// <summary>The full path of the data file named by the connection string.</summary>
        public string Database { get { return database; } }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        /// <summary>Opening never creates the file: SqlCeEngine.CreateDatabase does that.</summary>
        public void Open()
        {
            if (State == ConnectionState.Open)
                return;
            if (!File.Exists(database))
                throw new InvalidOperationException("The database file cannot be found. Check the path to the database. [ Data Source = " + database + " ]");
            Inner = new SqliteConnection("Data Source=" + database + ";Version=3;Default Timeout=30");
            Inner.Open();
            using (SqliteCommand busy = new SqliteCommand("PRAGMA busy_timeout = 30000", Inner))
                busy.ExecuteNonQuery();
            using (SqliteCommand version = new SqliteCommand("PRAGMA user_version", Inner))
            {
                if (Convert.ToInt32(version.ExecuteScalar()) != PasswordHash(password))
                {
                    Close();
                    throw new SqlCeException("The specified password does not match the database password. [ Data Source = " + database + " ]");
                }
            }
        }

        public void Close()
        {
            if (Inner != null)
            {
                Inner.Close();
                Inner.Dispose();
                Inner = null;
            }
            ActiveTransaction = null;
        }

        public void Dispose()
        {
            Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            ActiveTransaction = new SqlCeTransaction(this, Inner.BeginTransaction());
            return ActiveTransaction;
        }

        /// <summary>
        /// Reads 'Data Source' and resolves |DataDirectory| (the AppDomain's DataDirectory, else
        /// the application's base folder) and Windows backslashes.
        /// </summary>
        internal static string DataSourceOf(string connectionString)
        {
            string source = ValueOf(connectionString, "Data Source");
            const string marker = "|DataDirectory|";
            if (source.StartsWith(marker, StringComparison.OrdinalIgnoreCase))
            {
                string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dataDirectory))
                    dataDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // As ADO.NET expands it: one leading backslash is dropped, and a rooted rest stays
                // as it is.
                string rest = source.Substring(marker.Length);
                if (rest.StartsWith("\\"))
                    rest = rest.Substring(1);
                source = Path.Combine(dataDirectory, rest.Replace('\\', Path.DirectorySeparatorChar));
            }
            if (Path.DirectorySeparatorChar != '\\')
                source = source.Replace('\\', Path.DirectorySeparatorChar);
            return Path.GetFullPath(source);
        }

        internal static string ValueOf(string connectionString, string key)
        {
            string value = "";
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    value = part.Substring(eq + 1).Trim();
            }
            return value;
        }

        /// <summary>What user_version holds for a password: 0 for none, else an FNV-1a hash.</summary>
        internal static int PasswordHash(string password)
        {
            uint hash = 2166136261;
            foreach (char c in password)
                hash = (hash ^ c) * 16777619;
            return password.Length == 0 ? 0 : (int)hash;
        }
    }

    public sealed class SqlCeException : DbException
    {
        internal SqlCeException(string message) : base(message)
        {
        }
    }

    public sealed class SqlCeTransaction
    {
        private readonly SqlCeConnection connection;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
            connection.ActiveTransaction = null;
        }

        public void Rollback()
        {
            Inner.Rollback();
            connection.ActiveTransaction = null;
        }
    }

    public sealed class SqlCeEngine
    {
        private readonly string database;
        private readonly string password;

        public SqlCeEngine(string connectionString)
        {
            database = SqlCeConnection.DataSourceOf(connectionString);
            password = SqlCeConnection.ValueOf(connectionString, "Password");
        }

        /// <summary>Makes a new, empty database file that remembers its password.</summary>
        public void CreateDatabase()
        {
            if (File.Exists(database))
                throw new InvalidOperationException("The database file already exists. [ Data Source = " + database + " ]");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database + ";Version=3"))
            {
                connection.Open();
                using (SqliteCommand version = new SqliteCommand("PRAGMA user_version = " + SqlCeConnection.PasswordHash(password), connection))
                    version.ExecuteNonQuery();
            }
        }
    }

    /// <summary>GETDATE(): the local time, in the text form that stored dates take.</summary>
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return SqlCeValues.ToDbText(DateTime.Now);
        }
    }

    /// <summary>DATEADD(unit, n, date); the translator quotes the unit.</summary>
    [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class DateAddFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[1] == null || args[1] is DBNull || args[2] == null || args[2] is DBNull)
                return DBNull.Value;
            DateTime date = args[2] is DateTime ? (DateTime)args[2] : SqlCeValues.ParseDbText(args[2].ToString());
            double n = Convert.ToDouble(args[1]);
            switch (args[0].ToString().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": date = date.AddYears((int)n); break;
                case "month": case "mm": case "m": date = date.AddMonths((int)n); break;
                case "day": case "dd": case "d": date = date.AddDays(n); break;
                case "hour": case "hh": date = date.AddHours(n); break;
                case "minute": case "mi": case "n": date = date.AddMinutes(n); break;
                case "second": case "ss": case "s": date = date.AddSeconds(n); break;
                default: throw new ArgumentException("DATEADD unit not supported: " + args[0]);
            }
            return SqlCeValues.ToDbText(date);
        }
    }
}
