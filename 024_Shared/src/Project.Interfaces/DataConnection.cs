/*
 * Holds database connection settings and builds from them a connection string and an unopened
 * connection. Only SQL Server produces either: for Oracle or any other server type,
 * ConnectionString is empty and Connection is null. As a struct, each copy carries its own
 * settings, so changes to a copy do not reach the original.
 */
using System;
using System.Resources;
using System.Xml.Serialization;
using System.Data.Common;
using System.Data.SqlClient;

namespace Add.Interfaces
{
    [Serializable]
    public struct DBConnection : IDBConnection
    {
        private AuthenticationType _authetication;
        private DBServerType _dbType;
        private string _server;
        private string _database;
        private string _userName;
        private string _pswd;
        private string _applicationName;
        private string _connectionStringAddition;
        public AuthenticationType Authentication
        {
            get
            {
                return _authetication;
            }
            set
            {
                _authetication = value;
            }
        }
        public DBServerType DBType
        {
            get
            {
                return _dbType;
            }
            set
            {
                _dbType = value;
            }
        }
        /// <summary>
        /// Creates a new SqlConnection on every read without opening it, and the caller owns and
        /// closes it. A SqlException from the constructor gives null.
        /// </summary>
        public DbConnection Connection
        {
            get
            {

                if (ConnectionString == null)
                    return null;
                switch (DBType)
                {
                    case DBServerType.SqlServer:
                        try
                        {
                            return new SqlConnection(ConnectionString);
                        }
                        catch (SqlException)
                        {
                            return null;
                        }
                    case DBServerType.Oracle:
                        return null;
                    default:
                        return null;
                }
            }
        }
        public string ConnectionString
        {
            get
            {
                switch (DBType)
                {
                    // Server, Database and ApplicationName go into the builder, which quotes the
                    // values as needed. A null application name becomes empty.
                    case DBServerType.SqlServer:
                        //строка подключается динамически
                        var connectionStringBuilder = new SqlConnectionStringBuilder
                        {
                            DataSource = Server,
                            InitialCatalog = Database,
                            ApplicationName = ApplicationName ?? string.Empty
                        };
                        // SqlServer authentication sends UserName and Pswd with integrated
                        // security off. Windows turns integrated security on and sends no
                        // credentials. Any other value adds neither.
                        switch (Authentication)
                        {
                            case AuthenticationType.SqlServer:
                                connectionStringBuilder.IntegratedSecurity = false;
                                connectionStringBuilder.UserID = UserName;
                                connectionStringBuilder.Password = Pswd;
                                break;
                            case AuthenticationType.Windows:
                                connectionStringBuilder.IntegratedSecurity = true;
                                break;
                        }
                        // ConnectionStringAddition is appended after a semicolon without checking,
                        // so an addition of "Pooling=false" makes the result end in
                        // ";Pooling=false". A null addition leaves a trailing semicolon.
                        return string.Format("{0};{1}", connectionStringBuilder.ConnectionString, ConnectionStringAddition);
                    case DBServerType.Oracle:
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }
        public string Database
        {
            get
            {
                return _database;
            }
            set
            {
                _database = value;
            }
        }
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        public string Pswd
        {
            get
            {
                return _pswd;
            }
            set
            {
                _pswd = value;
            }
        }
        public string ApplicationName
        {
            get
            {
                return _applicationName;
            }
            set
            {
                _applicationName = value;
            }
        }
        public string ConnectionStringAddition
        {
            get
            {
                return _connectionStringAddition;
            }
            set
            {
                _connectionStringAddition = value;
            }
        }
        /// <summary>
        /// Shows server and database in brackets, such as [srv].[Main], keeping credentials out of
        /// the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}].[{1}]",
                Server,
                Database);
        }
    }
}
