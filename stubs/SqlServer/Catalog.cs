// Part of the SQL Server stand-in (see Program.cs): the catalog of databases and logins, kept in
// the data folder. seed.txt sets it up at the first start; catalog.txt keeps it from then on, in
// the same format, one entry a line, fields separated by '|':
//   database | name | state_desc (ONLINE, EMERGENCY, OFFLINE, ...) | user access (MULTI_USER, SINGLE_USER)
//            | T-SQL script that creates its tables (seed.txt only; a relative path is taken from the
//              stand-in's working folder, which start.sh makes the project's root)
//   login | name | type_desc (WINDOWS_LOGIN, SQL_LOGIN) | is_disabled (0, 1) | server roles (sysadmin ...)
// Each database is the SQLite file <name>.sqlite in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SqlServerStandIn
{
    class DatabaseEntry
    {
        public string Name;
        public string State = "ONLINE";
        public string UserAccess = "MULTI_USER";
        public string Script;
        /// <summary>The foreign keys switched off with ALTER TABLE ... NOCHECK CONSTRAINT, while the stand-in runs.</summary>
        public readonly HashSet<string> DisabledConstraints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    class LoginEntry
    {
        public string Name;
        public string Type = "WINDOWS_LOGIN";
        public bool Disabled;
        public List<string> Roles = new List<string>();
    }

    /// <summary>
    /// Login names compare as on SQL Server's default collation, without case; a Windows login
    /// "DOMAIN\user" may also be written with '/'.
    /// </summary>
    class LoginNameComparer : IComparer<string>, IEqualityComparer<string>
    {
        public static readonly LoginNameComparer Instance = new LoginNameComparer();

        public static string Normalize(string name)
        {
            return name.Replace('/', '\\');
        }

        public int Compare(string x, string y)
        {
            return string.Compare(Normalize(x), Normalize(y), StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(string x, string y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(string name)
        {
            return Normalize(name).ToUpperInvariant().GetHashCode();
        }
    }

    class Catalog
    {
        public static readonly string[] ServerRoles = { "sysadmin", "serveradmin", "setupadmin", "securityadmin", "processadmin", "dbcreator", "diskadmin", "bulkadmin" };

        private readonly string m_folder;
        private readonly List<DatabaseEntry> m_databases = new List<DatabaseEntry>();
        private readonly List<LoginEntry> m_logins = new List<LoginEntry>();
        private readonly List<Session> m_sessions = new List<Session>();

        public Catalog(string folder)
        {
            m_folder = folder;
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "catalog.txt");
            if (!File.Exists(file))
            {
                file = Path.Combine(folder, "seed.txt");
            }
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] fields = line.Split('|').Select(f => f.Trim()).ToArray();
                    if (fields[0] == "database" && fields.Length >= 2)
                    {
                        m_databases.Add(new DatabaseEntry
                        {
                            Name = fields[1],
                            State = fields.Length > 2 && fields[2] != "" ? fields[2] : "ONLINE",
                            UserAccess = fields.Length > 3 && fields[3] != "" ? fields[3] : "MULTI_USER",
                            Script = fields.Length > 4 && fields[4] != "" ? Path.GetFullPath(fields[4]) : null
                        });
                    }
                    else if (fields[0] == "login" && fields.Length >= 2)
                    {
                        m_logins.Add(new LoginEntry
                        {
                            Name = fields[1],
                            Type = fields.Length > 2 && fields[2] != "" ? fields[2] : "WINDOWS_LOGIN",
                            Disabled = fields.Length > 3 && fields[3] == "1",
                            Roles = fields.Length > 4 ? fields[4].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>()
                        });
                    }
                }
            }
            if (FindDatabase("master") == null)
            {
                m_databases.Insert(0, new DatabaseEntry { Name = "master" });
            }
            // A seeded database with a script is created by it, as an installer attaches the shipped database.
            foreach (DatabaseEntry database in m_databases.Where(d => d.Script != null && !File.Exists(DatabaseFile(d))))
            {
                string error = Session.RunScript(this, database, File.ReadAllText(database.Script));
                if (error != null)
                {
                    Console.Error.WriteLine("The script " + database.Script + " of database " + database.Name + " failed: " + error);
                }
            }
            Save();
        }

        public object Lock
        {
            get { return m_sessions; }
        }

        public IList<DatabaseEntry> Databases
        {
            get { return m_databases; }
        }

        public IList<LoginEntry> Logins
        {
            get { return m_logins; }
        }

        public string DatabaseFile(DatabaseEntry database)
        {
            return Path.Combine(m_folder, database.Name + ".sqlite");
        }

        public DatabaseEntry FindDatabase(string name)
        {
            return m_databases.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public LoginEntry FindLogin(string name)
        {
            return m_logins.FirstOrDefault(l => LoginNameComparer.Instance.Equals(l.Name, name));
        }

        /// <summary>IS_SRVROLEMEMBER: 1 or 0, null for an unknown role or login.</summary>
        public long? IsRoleMember(string role, string login)
        {
            lock (Lock)
            {
                LoginEntry entry = login == null ? null : FindLogin(login);
                if (entry == null || !ServerRoles.Contains(role, StringComparer.OrdinalIgnoreCase))
                {
                    return null;
                }
                return entry.Roles.Contains(role, StringComparer.OrdinalIgnoreCase) ? 1 : 0;
            }
        }

        public void Enter(Session session)
        {
            lock (Lock)
            {
                m_sessions.Add(session);
            }
        }

        public void Leave(Session session)
        {
            lock (Lock)
            {
                m_sessions.Remove(session);
            }
        }

        /// <summary>The other sessions whose current database this is.</summary>
        public List<Session> SessionsIn(DatabaseEntry database, Session except)
        {
            lock (Lock)
            {
                return m_sessions.Where(s => s != except && s.Database == database).ToList();
            }
        }

        /// <summary>Writes the catalog to catalog.txt; call under Lock after a change.</summary>
        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (DatabaseEntry database in m_databases)
            {
                lines.Add("database|" + database.Name + "|" + database.State + "|" + database.UserAccess);
            }
            foreach (LoginEntry login in m_logins)
            {
                lines.Add("login|" + login.Name + "|" + login.Type + "|" + (login.Disabled ? "1" : "0") + "|" + string.Join(" ", login.Roles));
            }
            File.WriteAllLines(Path.Combine(m_folder, "catalog.txt"), lines);
        }
    }
}
