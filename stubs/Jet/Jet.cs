// Replacement for the Jet engine behind ADOX, ADODB and System.Data.OleDb, which do not exist
// here: the same calls over an SQLite file (Mono.Data.Sqlite). The file is the connection
// string's Data Source, with '\' turned into '/'; the database password is not applied.
// As Jet does, Open fails on a missing or damaged file, '?' parameters bind by position,
// "SELECT TOP n" and FORMAT(date, 'yyyy/mm/dd') work, and a COUNT comes back as Int32.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Jet
{
    internal static class Engine
    {
        static Engine()
        {
            SqliteFunction.RegisterFunction(typeof(FormatFunction));
        }

        internal static string DataSource(string connectionString)
        {
            Match match = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase);
            return match.Groups[1].Value.Replace('\\', '/');
        }

        internal static SqliteConnection Open(string connectionString)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + DataSource(connectionString) + ";FailIfMissing=True");
            try
            {
                connection.Open();
                // A file that is not a database only fails on its first statement.
                using (SqliteCommand check = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master", connection))
                {
                    check.ExecuteScalar();
                }
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        internal static string Translate(string sql)
        {
            return Regex.Replace(sql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*)$", "$1$3 LIMIT $2", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    /// <summary>
    /// Jet's FORMAT on a date or date text; in its format m is the month and n the minute.
    /// </summary>
    [SqliteFunction(Name = "FORMAT", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class FormatFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            DateTime date;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return text;
            }
            string format = new string(Convert.ToString(args[1]).Select(c => c == 'm' ? 'M' : c == 'n' ? 'm' : c).ToArray());
            return date.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}

namespace ADODB
{
    public class Connection
    {
        internal SqliteConnection Sqlite;

        /// <summary>
        /// UserID and Options are ignored in this stub, whereas ADO uses UserID to log in and
        /// Options to choose an asynchronous open.
        /// </summary>
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            Sqlite = Jet.Engine.Open(ConnectionString);
        }

        public void Close()
        {
            Sqlite.Dispose();
        }
    }
}

namespace ADOX
{
    public enum DataTypeEnum
    {
        adDouble = 5,
        adVarWChar = 202,
        adLongVarWChar = 203
    }

    public class Catalog
    {
        public Catalog()
        {
            Tables = new Tables(this);
        }

        public object ActiveConnection { get; set; }

        public Tables Tables { get; }

        /// <summary>
        /// This stub only makes an empty file and leaves ActiveConnection unset; ADOX's Create also
        /// opens the new database and sets ActiveConnection to it.
        /// </summary>
        public void Create(string ConnectString)
        {
            SqliteConnection.CreateFile(Jet.Engine.DataSource(ConnectString));
        }
    }

    public class Tables
    {
        private readonly Catalog catalog;

        internal Tables(Catalog catalog)
        {
            this.catalog = catalog;
        }

        public void Append(Table table)
        {
            string columns = string.Join(", ", table.Columns.List.Select(c => "[" + c.Item1 + "] " + SqlType(c.Item2, c.Item3)));
            // Only an ADODB.Connection works as ActiveConnection in this stub; ADOX also accepts a
            // connection string there.
            using (SqliteCommand command = new SqliteCommand("CREATE TABLE [" + table.Name + "] (" + columns + ")", ((ADODB.Connection)catalog.ActiveConnection).Sqlite))
            {
                command.ExecuteNonQuery();
            }
        }

        private static string SqlType(DataTypeEnum type, int size)
        {
            switch (type)
            {
                case DataTypeEnum.adDouble:
                    return "DOUBLE";
                case DataTypeEnum.adLongVarWChar:
                    return "TEXT";
                default:
                    return "VARCHAR(" + size + ")";
            }
        }
    }

    public class Table
    {
        public string Name { get; set; }

        public Columns Columns { get; } = new Columns();
    }

    public class Columns
    {
        internal readonly List<Tuple<string, DataTypeEnum, int>> List = new List<Tuple<string, DataTypeEnum, int>>();

        public void Append(string Item, DataTypeEnum Type, int DefinedSize)
        {
            List.Add(Tuple.Create(Item, Type, DefinedSize));
        }
    }
}

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private readonly string connectionString;
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Open()
        {
            Sqlite = Jet.Engine.Open(connectionString);
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
        }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = Prepare())
            {
                object result = command.ExecuteScalar();
                return result is long ? (object)Convert.ToInt32(result) : result;
            }
        }

        private SqliteCommand Prepare()
        {
            SqliteCommand command = new SqliteCommand(Jet.Engine.Translate(commandText), connection.Sqlite);
            foreach (object value in Parameters.Values)
            {
                command.Parameters.Add(new SqliteParameter { Value = value });
            }
            return command;
        }
    }
}
