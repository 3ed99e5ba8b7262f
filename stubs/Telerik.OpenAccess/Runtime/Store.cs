// Part of the OpenAccess stand-in (see OpenAccess.cs): the database a model is kept in. A
// connection is named by its id in the <connectionStrings> of the configuration file beside an
// assembly that holds the model (for PersistentData.dll, PersistentData.dll.config), or given as a
// connection string. Every statement goes to SQL Server through System.Data.SqlClient.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Telerik.OpenAccess.Exceptions;

namespace Telerik.OpenAccess.Runtime
{
    internal class Store
    {
        public Store(Model model, string connectionString)
        {
            Model = model;
            ConnectionString = connectionString;
        }

        public Model Model { get; private set; }

        public string ConnectionString { get; private set; }

        public SqlConnectionStringBuilder Settings
        {
            get { return new SqlConnectionStringBuilder(ConnectionString); }
        }

        /// <summary>The connection string of a connection id, from the configuration beside the assemblies.</summary>
        public static string Resolve(string connectionId, IEnumerable<Assembly> assemblies)
        {
            if (connectionId.Contains("="))
            {
                return connectionId;
            }
            foreach (Assembly assembly in assemblies)
            {
                string file = assembly.Location + ".config";
                if (!File.Exists(file))
                {
                    continue;
                }
                XmlDocument config = new XmlDocument();
                config.Load(file);
                foreach (XmlElement entry in config.SelectNodes("/configuration/connectionStrings/add"))
                {
                    if (entry.GetAttribute("name") == connectionId)
                    {
                        return entry.GetAttribute("connectionString");
                    }
                }
            }
            throw new OpenAccessException("No connection '" + connectionId + "' is defined in the configuration of " + string.Join(", ", assemblies.Select(a => a.GetName().Name)) + ".", null);
        }

        /// <summary>An open connection to the database; SQL Server's errors become OpenAccess's.</summary>
        public SqlConnection Open()
        {
            return Open(ConnectionString);
        }

        /// <summary>
        /// Its callers retry on their own (ObjectScopeProvider), so SqlClient's retry of a database
        /// that cannot be opened (10 s) is left out.
        /// </summary>
        public static SqlConnection Open(string connectionString)
        {
            SqlConnectionStringBuilder settings = new SqlConnectionStringBuilder(connectionString);
            settings.ConnectRetryCount = 0;
            SqlConnection connection = new SqlConnection(settings.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (SqlException error)
            {
                connection.Dispose();
                throw Translate(error);
            }
            return connection;
        }

        /// <summary>
        /// A database that cannot be opened (4060) gives DatabaseNotFoundException, any other error
        /// of the server OpenAccessException; both carry the server's error.
        /// </summary>
        public static OpenAccessException Translate(SqlException error)
        {
            BackendError backendError = new BackendError(error.Number, error.Message);
            if (error.Number == 4060)
            {
                return new DatabaseNotFoundException(error.Message, error, backendError);
            }
            return new OpenAccessException(error.Message, error, backendError);
        }

        public static SqlCommand Command(SqlConnection connection, string sql, IList<object> values)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + i, Parameter(values[i]));
            }
            return command;
        }

        public static int Execute(SqlConnection connection, string sql, params object[] values)
        {
            try
            {
                using (SqlCommand command = Command(connection, sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (SqlException error)
            {
                throw Translate(error);
            }
        }

        /// <summary>The rows of a query, each as its values by column name.</summary>
        public static List<Dictionary<string, object>> Query(SqlConnection connection, string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                using (SqlCommand command = Command(connection, sql, values))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            catch (SqlException error)
            {
                throw Translate(error);
            }
            return rows;
        }

        /// <summary>INSERT of many rows, a few hundred in each statement.</summary>
        public static void Insert(SqlConnection connection, string table, IList<string> columns, IList<object[]> rows)
        {
            int chunk = Math.Max(1, 900 / columns.Count);
            for (int start = 0; start < rows.Count; start += chunk)
            {
                StringBuilder sql = new StringBuilder("INSERT INTO [" + table + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES ");
                List<object> values = new List<object>();
                for (int r = start; r < Math.Min(rows.Count, start + chunk); r++)
                {
                    sql.Append(r > start ? ", (" : "(");
                    for (int c = 0; c < columns.Count; c++)
                    {
                        sql.Append((c > 0 ? ", @p" : "@p") + values.Count);
                        values.Add(rows[r][c]);
                    }
                    sql.Append(")");
                }
                Execute(connection, sql.ToString(), values.ToArray());
            }
        }

        /// <summary>A value as the column keeps it: dates within SQL Server's datetime range and precision.</summary>
        public static object Column(object value)
        {
            if (value is DateTime)
            {
                DateTime time = (DateTime)value;
                if (time < SqlDateTime.MinValue.Value)
                {
                    time = SqlDateTime.MinValue.Value;
                }
                else if (time > SqlDateTime.MaxValue.Value)
                {
                    time = SqlDateTime.MaxValue.Value;
                }
                return new SqlDateTime(time).Value;
            }
            return value;
        }

        private static object Parameter(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            ObjectIdentity identity = value as ObjectIdentity;
            return identity != null ? (object)identity.Id : Column(value);
        }
    }

    /// <summary>Ids of new objects, from the table voa_keygen (last id used, by table).</summary>
    internal static class KeyGenerator
    {
        public const string Table = "voa_keygen";

        /// <summary>The next count ids of the table; run inside the transaction that inserts them.</summary>
        public static int Next(SqlConnection connection, ClassMap map, int count)
        {
            if (Store.Execute(connection, "UPDATE [voa_keygen] SET [last_used_id] = [last_used_id] + @p0 WHERE [table_name] = @p1", count, map.Table) == 0)
            {
                Store.Execute(connection, "INSERT INTO [voa_keygen] ([table_name], [last_used_id]) VALUES (@p1, (SELECT COALESCE(MAX([" + map.IdColumn + "]), 0) FROM [" + map.Table + "]) + @p0)", count, map.Table);
            }
            object last = Store.Query(connection, "SELECT [last_used_id] FROM [voa_keygen] WHERE [table_name] = @p0", map.Table)[0]["last_used_id"];
            return Convert.ToInt32(last) - count + 1;
        }
    }

    internal class BackendError : IBackendError
    {
        public BackendError(int number, string description)
        {
            Number = number;
            Description = description;
        }

        public int Number { get; private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            return "SQL Server error " + Number + ": " + Description;
        }
    }
}
