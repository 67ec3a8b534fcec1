/*
 * Tests sign-in and permission checks of ServiceSession against sample users from the test
 * configuration. LoginAttemptsLeft reports on the user of the latest UserIsValid call: alice has a
 * limited number of attempts, bob has none. The server-error test runs in a separate AppDomain
 * with a rewritten copy of the configuration and passes the status code back through that domain's
 * data.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.ServiceModel.Web;
using OblaVo.Bacchus.Security.Common;
using QPulseRestService.CoreServices.Helpers;
using Xunit;

namespace Tests
{
    /// <summary>Sign-in through the SQL Server stand-in's sample users (tests/App.config).</summary>
    public class ServiceSessionTests
    {
        [Fact]
        public void UserIsValidChecksThePassword()
        {
            Assert.True(ServiceSession.UserIsValid("bob", "bob-pw"));
            Assert.False(ServiceSession.UserIsValid("bob", "wrong"));
        }

        [Fact]
        public void LoginAttemptsLeftCountsWrongPasswordsOfALimitedUser()
        {
            // A correct sign-in first makes LoginAttemptsLeft report alice's count, so Value can
            // be read; one wrong password must then lower it by one.
            ServiceSession.UserIsValid("alice", "alice-pw");
            int left = ServiceSession.LoginAttemptsLeft().Value;
            ServiceSession.UserIsValid("alice", "wrong");
            Assert.Equal(left - 1, ServiceSession.LoginAttemptsLeft());

            ServiceSession.UserIsValid("bob", "wrong");
            // Null here means bob, unlike alice, has no limit on attempts.
            Assert.Null(ServiceSession.LoginAttemptsLeft());
        }

        [Fact]
        public void CurrentAuthenticationModeIsTheConfiguredOne()
        {
            Assert.Equal(AuthenticationMode.MixedSecurity, ServiceSession.CurrentAuthenticationMode());
        }

        [Fact]
        public void SessionForADatabaseWithoutConnectionIsAServerError()
        {
            // The configuration is read-only here, so the session starts in a domain of its own.
            string config = Path.GetTempFileName();
            // The copy swaps value="Documents" for value="Elsewhere", so the session is opened
            // against a database that has no connection.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("value=\"Documents\"", "value=\"Elsewhere\""));
            var domain = AppDomain.CreateDomain("Elsewhere", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // DoCallBack runs the static StartSession inside the new domain; the caught status is
            // stored with SetData there and read back here with GetData.
            domain.DoCallBack(StartSession);
            Assert.Equal(HttpStatusCode.InternalServerError, domain.GetData("StatusCode"));
            AppDomain.Unload(domain);
        }

        private static void StartSession()
        {
            // If no WebProtocolException is thrown, nothing is stored, GetData returns null and
            // the assertion fails.
            try
            {
                new ServiceSession("bob", "bob-pw");
            }
            catch (WebProtocolException e)
            {
                AppDomain.CurrentDomain.SetData("StatusCode", e.StatusCode);
            }
        }

        [Fact]
        public void IsAllowedGrantsCommandZeroGlobalPermissionsAndTheObjectsOwn()
        {
            // A securable object whose only command is 7.
            var document = new Securable((SecurableCommandID)7);
            using (new ServiceSession("carol", "carol-pw"))
            {
                // Command 0 is granted for any object, 42 through carol's global permissions, 7
                // because the object has it, and 8 matches neither.
                Assert.True(SecurityHelper.IsAllowed(document, (SecurableCommandID)0));
                Assert.True(SecurityHelper.IsAllowed(document, (SecurableCommandID)42));
                Assert.True(SecurityHelper.IsAllowed(document, (SecurableCommandID)7));
                Assert.False(SecurityHelper.IsAllowed(document, (SecurableCommandID)8));
            }
        }

        private class Securable : ISecurable
        {
            private readonly SecurableCommandID mCommand;

            public Securable(SecurableCommandID command)
            {
                mCommand = command;
            }

            /// <summary>
            /// An object has exactly one command, so the match is plain equality.
            /// </summary>
            public bool HasSecurableCommand(SecurableCommandID commandID)
            {
                return commandID == mCommand;
            }
        }
    }
}
