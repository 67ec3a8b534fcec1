// Stand-in for the quality system's business objects that sign a caller in: a plain sign-in over the
// tables Person (UserName, Password, FullName, LoginFailuresRemaining) and PersonPermission
// (UserName, CommandID) of the database that each <connectionStrings> entry names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using CSLA.Security;
using OblaVo.Bacchus.Security.Common;

namespace OblaVo.Bacchus.Security.Common
{
    public enum AuthenticationMode
    {
        NoSecurity,
        NativeSecurity,
        MixedSecurity,
        WindowsSecurity
    }

    public enum ClientType
    {
        ExternalInterfaceCaller
    }

    /// <summary>The id of a command that a user may be allowed to run.</summary>
    public enum SecurableCommandID
    {
    }

    /// <summary>An object that grants commands of its own.</summary>
    public interface ISecurable
    {
        bool HasSecurableCommand(SecurableCommandID commandID);
    }

    public static class SecurityInfoCollection
    {
        /// <summary>The global command ids of the signed-in user.</summary>
        public static ArrayList GetNISPermissions()
        {
            var permissions = new ArrayList();
            var identity = (OblaVo.Bacchus.BusinessObjects.Common.BacchusIdentity)Thread.CurrentPrincipal.Identity;
            if (!identity.IsAuthenticated)
            {
                return permissions;
            }
            using (var conn = new SqlConnection(identity.Connection.ConnectionString))
            {
                var comm = new SqlCommand("SELECT CommandID FROM PersonPermission WHERE UserName = @UserName", conn);
                comm.Parameters.AddWithValue("@UserName", identity.Name);
                conn.Open();
                using (var reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        permissions.Add((SecurableCommandID)reader.GetInt32(0));
                    }
                }
            }
            return permissions;
        }
    }
}

namespace OblaVo.Bacchus.BusinessObjects.Common
{
    public class ConnectionInfo
    {
        public ConnectionInfo(ConnectionStringSettings settings, AuthenticationMode mode)
        {
            Name = settings.Name;
            ConnectionString = settings.ConnectionString;
            ProviderName = settings.ProviderName;
            AuthenticationMode = mode;
        }

        public string Name { get; private set; }
        public string ConnectionString { get; private set; }
        public string ProviderName { get; private set; }
        public AuthenticationMode AuthenticationMode { get; private set; }
    }

    public class ConnectionInfoCollection : List<ConnectionInfo>
    {
        /// <summary>The connection to the named database, or null.</summary>
        public ConnectionInfo this[string databaseName]
        {
            get { return Find(c => c.Name == databaseName); }
        }
    }

    public class LoginAvailabilityInfo
    {
        /// <summary>One connection per configured connection string; null when there is none.</summary>
        public ConnectionInfoCollection AvailableConnections { get; private set; }

        public static LoginAvailabilityInfo GetLoginAvailabilityInfo()
        {
            string setting = ConfigurationManager.AppSettings["AuthenticationMode"];
            var mode = string.IsNullOrEmpty(setting) ? AuthenticationMode.NativeSecurity : (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), setting);
            var connections = new ConnectionInfoCollection();
            foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
            {
                connections.Add(new ConnectionInfo(settings, mode));
            }
            return new LoginAvailabilityInfo { AvailableConnections = connections.Count == 0 ? null : connections };
        }
    }

    public class BacchusIdentity : IIdentity
    {
        internal BacchusIdentity(string name, ConnectionInfo connection)
        {
            Name = name;
            Connection = connection;
            LoginFailuresRemaining = int.MaxValue;
        }

        public string Name { get; private set; }
        public string AuthenticationType { get { return "Password"; } }
        public bool IsAuthenticated { get; internal set; }
        public ConnectionInfo Connection { get; private set; }
        public string FullName { get; internal set; }

        /// <summary>Failed logins left before the user is locked out; int.MaxValue for no limit.</summary>
        public int LoginFailuresRemaining { get; internal set; }

        public void LogOut()
        {
            IsAuthenticated = false;
        }
    }

    public class BacchusPrincipal : BusinessPrincipalBase
    {
        /// <summary>Puts an unauthenticated principal on the thread.</summary>
        public BacchusPrincipal() : this(new BacchusIdentity(string.Empty, null)) { }

        private BacchusPrincipal(BacchusIdentity identity) : base(identity)
        {
            Thread.CurrentPrincipal = this;
        }

        /// <summary>Native login: user name and password.</summary>
        public static void Login(string userName, string password, ConnectionInfo connection, ClientType clientType)
        {
            SignIn(userName, password, connection);
        }

        /// <summary>Mixed login: the password is checked as in a native login.</summary>
        public static void Login(string userName, string domain, string password, ConnectionInfo connection, ClientType clientType, bool nativeLogin)
        {
            SignIn(userName, password, connection);
        }

        /// <summary>Windows login: the user has been authenticated by Windows, so only its existence is checked.</summary>
        public static void Login(string userName, ConnectionInfo connection, ClientType clientType)
        {
            SignIn(userName, null, connection);
        }

        private static void SignIn(string userName, string password, ConnectionInfo connection)
        {
            var identity = new BacchusIdentity(userName, connection);
            using (var conn = new SqlConnection(connection.ConnectionString))
            {
                var select = new SqlCommand("SELECT Password, FullName, LoginFailuresRemaining FROM Person WHERE UserName = @UserName", conn);
                select.Parameters.AddWithValue("@UserName", userName);
                conn.Open();
                string storedPassword;
                using (var reader = select.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        new BacchusPrincipal(identity);
                        return;
                    }
                    storedPassword = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                    identity.FullName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    identity.LoginFailuresRemaining = reader.IsDBNull(2) ? int.MaxValue : reader.GetInt32(2);
                }

                if (identity.LoginFailuresRemaining > 0 && (password == null || password == storedPassword))
                {
                    identity.IsAuthenticated = true;
                }
                else if (identity.LoginFailuresRemaining > 0 && identity.LoginFailuresRemaining < int.MaxValue)
                {
                    identity.LoginFailuresRemaining--;
                    var update = new SqlCommand("UPDATE Person SET LoginFailuresRemaining = @Remaining WHERE UserName = @UserName", conn);
                    update.Parameters.AddWithValue("@Remaining", identity.LoginFailuresRemaining);
                    update.Parameters.AddWithValue("@UserName", userName);
                    update.ExecuteNonQuery();
                }
            }
            new BacchusPrincipal(identity);
        }
    }

    /// <summary>What the signed-in user's identity holds.</summary>
    public static class IdentityUtils
    {
        private static BacchusIdentity Current
        {
            get { return (BacchusIdentity)Thread.CurrentPrincipal.Identity; }
        }

        public static string GetCurrentUserConnectionString() { return Current.Connection.ConnectionString; }
        public static string GetCurrentUserConnectionID() { return Current.Connection.Name; }
        public static string GetCurrentuserCulture() { return CultureInfo.CurrentCulture.Name; }
        public static string GetCurrentUserDBType() { return Current.Connection.ProviderName; }
        public static string GetCurrentUserFullName() { return Current.FullName; }
    }
}
