using System;
using System.Configuration;
using System.Security.Principal;
using System.Threading;
using System.Web;
using OblaVo.Bacchus.BusinessObjects.Common;
using OblaVo.Bacchus.Security.Common;
using QPulseRestService.CoreServices.Exceptions;

namespace QPulseRestService.CoreServices.Helpers
{
    /// <summary>
    /// Represents a session for a service
    /// </summary>
    public class ServiceSession: IServiceSession
    {
        #region Public Constructors

        /// <summary>
        /// Create a new service session
        /// </summary>
        /// <param name="username">The username to login as</param>
        /// <param name="password">The password to login with</param>
        public ServiceSession(string username, string password)
        {
            // Both fields must be set before Init, which logs in with them.
            mUserName = username;
            mPassword = password;
            Init();
        }

        /// <summary>
        /// Create a new service session
        /// </summary>
        /// <param name="principal">Custom principal containing username/password</param>
        public ServiceSession(CustomPrincipal principal)
        {
            // The principal's identity must be a CustomIdentity; the direct cast throws for any
            // other identity type.
            mUserName = ((CustomIdentity)principal.Identity).UserName;
            mPassword = ((CustomIdentity)principal.Identity).Password;
            // The override flag is readonly, so it can only be set here, before Init reads it.
            mOverrideWindowsUserName = principal.OverrideWindowsAuthentication;
            Init();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the <see cref="AuthenticationMode"/> for the current database selection
        /// </summary>
        /// <returns>The <see cref="AuthenticationMode"/> found</returns>
        public static AuthenticationMode CurrentAuthenticationMode()
        {
            // The thread principal is saved so that it can be put back on the path where no
            // connection matches the configured name.
            IPrincipal sessionPrincipal = Thread.CurrentPrincipal;
            var databaseName = ConfigurationManager.AppSettings["Database"];
            try
            {
                // A CSLA data portal failure reaches the caller as a server error, not as the raw
                // exception.
                ConnectionInfoCollection connections = LoginAvailabilityInfo.GetLoginAvailabilityInfo().AvailableConnections;
                ConnectionInfo connection = connections[databaseName];
                if (connection != null)
                {
                    return connection.AuthenticationMode;
                }

            }
            catch (CSLA.DataPortalException)
            {
                throw ServiceException.ServerError();
            }

            Thread.CurrentPrincipal = sessionPrincipal;
            return AuthenticationMode.NoSecurity;
        }

        /// <summary>
        /// Dispose of the current service session
        /// </summary>
        void IDisposable.Dispose()
        {
            // Logs out whatever BacchusIdentity is on the current thread, so disposal must happen
            // on the thread that logged in. The direct cast throws if the identity is of another
            // type.
            var currentIdentity = (BacchusIdentity)Thread.CurrentPrincipal.Identity;
            if (currentIdentity != null)
            {
                currentIdentity.LogOut();
            }
        }

        /// <summary>
        /// Gets the url for the root of the virtual folder
        /// </summary>
        public string VirtualFolderRoot
        {
            get { return string.Format("http://{0}{1}", HttpContext.Current.Server.MachineName, HttpContext.Current.Request.ApplicationPath); }
        }

        /// <summary>
        /// The database connectionstring
        /// </summary>
        public string ConnectionString
        {
            get { return IdentityUtils.GetCurrentUserConnectionString(); }
        }

        /// <summary>
        /// Gets the connection id for the current connection
        /// </summary>
        public string ConnectionID
        {
            get { return IdentityUtils.GetCurrentUserConnectionID(); }
        }

        /// <summary>
        /// The culture
        /// </summary>
        public string Culture
        {
            get { return IdentityUtils.GetCurrentuserCulture(); }
        }

        /// <summary>
        /// The sql provider (.bacchus provider)
        /// </summary>
        public string Provider
        {
            get { return IdentityUtils.GetCurrentUserDBType(); }
        }

        /// <summary>
        /// The db type, this is the same as the provider and is what is used in qpulse applications
        /// </summary>
        public string DbType
        {
            get { return IdentityUtils.GetCurrentUserDBType(); }
        }

        /// <summary>
        /// Gets the location of where QPulse main is installed
        /// </summary>
        public string QPulseWebAddress
        {
            get { return ConfigurationManager.AppSettings["QPulseWebLocation"].TrimEnd(new[] { '/' }); }
        }

        /// <summary>
        /// The full name from the user
        /// </summary>
        public string FullName
        {
            get { return IdentityUtils.GetCurrentUserFullName();}
        }

        public string DocumentServicePath
        {
            get { return string.Format("{0}/{1}", VirtualFolderRoot, "Documents.svc"); }
        }

        /// <summary>
        /// Gets a bool that indicates if a username/password is valid
        /// for qpulse
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <returns><c>True</c> if username/password is valid, <c>False</c> if not.</returns>
        public static bool UserIsValid(string username, string password)
        {
            // Without the override flag, the configured authentication mode decides how the login
            // is made.
            return UserIsValid(username, password, false);
        }

        /// <summary>
        /// Gets a bool that indicates if a username/password is valid
        /// for qpulse
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="overrideWindowsLogin">True to only allow standard security, false otherwise</param>
        /// <returns><c>True</c> if username/password is valid, <c>False</c> if not.</returns>
        public static bool UserIsValid(string username, string password, bool overrideWindowsLogin)
        {
            var databaseName = ConfigurationManager.AppSettings["Database"];
            ConnectionInfo connInfo = GetConnInfo(databaseName);

            // The new principal is discarded, so only its constructor's side effect is relied on
            // before logging in.
            new BacchusPrincipal();
            if (connInfo == null)
            {
                throw ServiceException.ServerError();
            }

            // The override forces a username/password login whatever mode is configured, so it
            // takes precedence over the mixed and Windows branches.
            if (connInfo.AuthenticationMode == AuthenticationMode.NativeSecurity || overrideWindowsLogin)
            {
                BacchusPrincipal.Login(username, password, connInfo, ClientType.ExternalInterfaceCaller);
            }
            else if (connInfo.AuthenticationMode == AuthenticationMode.MixedSecurity)
            {
                BacchusPrincipal.Login(username, string.Empty, password, connInfo, ClientType.ExternalInterfaceCaller, true);
            }
            else if (connInfo.AuthenticationMode == AuthenticationMode.WindowsSecurity)
            {
                // In Windows mode an empty username skips the login. The result then depends on
                // whatever identity is already on the thread.
                if (!string.IsNullOrEmpty(username))
                {
                    BacchusPrincipal.Login(username, connInfo, ClientType.ExternalInterfaceCaller);
                }
            }
            else
            {
                throw ServiceException.ServerError();
            }

            var currentIdentity = (BacchusIdentity)Thread.CurrentPrincipal.Identity;
            if (currentIdentity != null)
            {
                // The flag is read before LogOut so that it reflects this login attempt. Logging
                // out leaves no session behind after the check.
                bool isAuthenticated = currentIdentity.IsAuthenticated;
                currentIdentity.LogOut();
                return isAuthenticated;
            }

            return false;
        }

        /// <summary>
        /// Gets the number of login attempts left for the last person who logged in
        /// </summary>
        /// <returns>The number of attempts left</returns>
        public static int? LoginAttemptsLeft()
        {
            // Reads the identity left by the last login on this thread.
            var currentIdentity = (BacchusIdentity)Thread.CurrentPrincipal.Identity;
            if (currentIdentity == null)
                return null;

            // int.MaxValue is treated as "no limit" and reported as null. For example, 3 remaining
            // gives 3, and int.MaxValue gives null.
            if (currentIdentity.LoginFailuresRemaining < int.MaxValue)
                return currentIdentity.LoginFailuresRemaining;

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initialize the service session
        /// </summary>
        protected void Init()
        {
            // Fails with a server error before any login if no connections are available.
            Validate();
            var databaseName = ConfigurationManager.AppSettings["Database"];
            ConnectionInfo connInfo = GetConnInfo(databaseName);

            new BacchusPrincipal();
            if (connInfo == null)
            {
                throw ServiceException.ServerError();
            }

            // The login branches are the same as in UserIsValid. Unlike UserIsValid, the session
            // stays logged in until Dispose.
            if (connInfo.AuthenticationMode == AuthenticationMode.NativeSecurity || mOverrideWindowsUserName)
            {
                BacchusPrincipal.Login(mUserName, mPassword, connInfo, ClientType.ExternalInterfaceCaller);
            }
            else if(connInfo.AuthenticationMode == AuthenticationMode.MixedSecurity)
            {
                BacchusPrincipal.Login(mUserName, string.Empty, mPassword, connInfo, ClientType.ExternalInterfaceCaller, true);
            }
            else if (connInfo.AuthenticationMode == AuthenticationMode.WindowsSecurity)
            {
                if (!string.IsNullOrEmpty(mUserName))
                {
                    BacchusPrincipal.Login(mUserName, connInfo, ClientType.ExternalInterfaceCaller);
                }
            }
            else
            {
                throw ServiceException.ServerError();
            }

            var currentIdentity = (BacchusIdentity) Thread.CurrentPrincipal.Identity;
            // A failed login surfaces as UserNotAuthenticated, naming the user. In Windows mode
            // with an empty username, no login was attempted, and this checks the identity already
            // on the thread.
            if (!currentIdentity.IsAuthenticated)
            {
                throw ServiceException.UserNotAuthenticated(mUserName);
            }
        }

        /// <summary>
        /// Gets a connection info object for a given database
        /// </summary>
        /// <param name="databaseName">The given db name</param>
        /// <returns><see cref="ConnectionInfo"/> object</returns>
        private static ConnectionInfo GetConnInfo(string databaseName)
        {
            try
            {
                ConnectionInfoCollection connections = LoginAvailabilityInfo.GetLoginAvailabilityInfo().AvailableConnections;
                // Callers treat a null result as "no such database" and raise a server error.
                return connections[databaseName];
            }
            catch (CSLA.DataPortalException)
            {
                throw ServiceException.ServerError();
            }
        }

        /// <summary>
        /// Validate that connections to the QPulse System are available
        /// </summary>
        internal static void Validate()
        {
            // The caller's principal is saved because a placeholder principal is installed for the
            // availability check.
            IPrincipal sessionPrincipal = Thread.CurrentPrincipal;

            // Have to set an initial principal in order to connect to the login service
            new BacchusPrincipal();
            ConnectionInfoCollection connections = LoginAvailabilityInfo.GetLoginAvailabilityInfo().AvailableConnections;

            if (connections == null)
            {
                throw ServiceException.ServerError();
            }

            // The saved principal is restored only when connections were found; the throw above
            // leaves the placeholder in place.
            Thread.CurrentPrincipal = sessionPrincipal;
        }
        #endregion

        #region Private Variables

        private readonly bool mOverrideWindowsUserName;
        private string mUserName = string.Empty;
        private string mPassword = string.Empty;

        #endregion
    }

    /// <summary>
    /// A custom principal object to allow for UserName/Password
    /// to be passed to the underlying service collection
    /// </summary>
    public class CustomPrincipal: IPrincipal
    {
        /// <summary>
        /// Creates a new custom principal
        /// </summary>
        /// <param name="username">The given username</param>
        /// <param name="password">The login password</param>
        public CustomPrincipal(string username, string password)
        {
            // CustomIdentity only carries the credentials; it always reports itself as
            // unauthenticated, and ServiceSession does the real login.
            var identity = new CustomIdentity();
            identity.UserName = username;
            identity.Password = password;
            Identity = identity;
        }

        /// <summary>
        /// True to override windows authentication and ASSUME that user/pass auth is to be used,
        /// false otherwise
        /// </summary>
        public bool OverrideWindowsAuthentication { get; set; }

        /// <summary>
        /// Determine whether the principal belongs to the specified role.
        /// </summary>
        /// <param name="role">The name of the role for which to check membership.</param>
        /// <returns>Always false.</returns>
        public bool IsInRole(string role)
        {
            // Roles are never granted through this principal.
            return false;
        }

        /// <summary>
        /// Retrieve the identity object for the current principal.
        /// </summary>
        public IIdentity Identity { get; private set; }
    }

    /// <summary>
    /// A custom identity object to allow for username/password passed
    /// to the underlying service collection
    /// </summary>
    public class CustomIdentity: IIdentity
    {
        #region Public Members

        /// <summary>
        /// Gets or sets the UserName associated with this identity
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Name is always empty for this identity.
        /// </summary>
        public string Name { get { return string.Empty; } }

        /// <summary>
        /// AuthenticationType
        /// </summary>
        public string AuthenticationType { get { return "Custom"; } }

        /// <summary>
        /// IsAuthenticated
        /// </summary>
        public bool IsAuthenticated { get { return false; } }

        #endregion
    }
}
