// Part of the OpenAccess stand-in (see OpenAccess.cs): the schema handler of a context. It writes
// the DDL of the model (every table, or what an existing database lacks) and runs it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Telerik.OpenAccess.Runtime
{
    internal class SchemaHandler : ISchemaHandler
    {
        private readonly Store m_store;

        public SchemaHandler(Store store)
        {
            m_store = store;
        }

        private string Name
        {
            get { return m_store.Settings.InitialCatalog; }
        }

        /// <summary>
        /// A connection to the database, or to master: without pooling, so that the failed open of
        /// a database that is made afterwards does not block the next one.
        /// </summary>
        private SqlConnection Open(string database)
        {
            SqlConnectionStringBuilder settings = m_store.Settings;
            settings.InitialCatalog = database;
            settings.Pooling = false;
            return Store.Open(settings.ConnectionString);
        }

        public bool DatabaseExists()
        {
            using (SqlConnection connection = Open("master"))
            {
                return Store.Query(connection, "SELECT [name] FROM sys.databases WHERE [name] = @p0", Name).Count > 0;
            }
        }

        public void CreateDatabase()
        {
            using (SqlConnection connection = Open("master"))
            {
                Store.Execute(connection, "CREATE DATABASE [" + Name.Replace("]", "]]") + "]");
            }
        }

        public string CreateDDLScript()
        {
            return m_store.Model.CreateScript();
        }

        /// <summary>The tables and columns of the model the database lacks; it throws when there is no database.</summary>
        public string CreateUpdateDDLScript(SchemaUpdateProperties properties)
        {
            StringBuilder script = new StringBuilder();
            using (SqlConnection connection = Open(Name))
            {
                foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> table in m_store.Model.Tables())
                {
                    List<string> existing = Columns(connection, table.Key);
                    if (existing == null)
                    {
                        script.AppendLine(m_store.Model.CreateTable(table.Key, table.Value));
                        continue;
                    }
                    foreach (KeyValuePair<string, string> column in table.Value.Where(c => !existing.Contains(c.Key, StringComparer.OrdinalIgnoreCase)))
                    {
                        script.AppendLine("ALTER TABLE [" + table.Key + "] ADD [" + column.Key + "] " + column.Value.Replace("NOT NULL", "NULL") + ";");
                    }
                }
            }
            return script.ToString();
        }

        public void ExecuteDDLScript(string script)
        {
            using (SqlConnection connection = Open(Name))
            {
                Store.Execute(connection, script);
            }
        }

        /// <summary>The columns of a table, null when the database has no such table (208).</summary>
        private static List<string> Columns(SqlConnection connection, string table)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT * FROM [" + table + "] WHERE 1 = 0", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                }
            }
            catch (SqlException error) when (error.Number == 208)
            {
                return null;
            }
        }
    }
}
