/*
 * Checks a password-validating cmdlet against a local LDAP server, and checks how it rewrites
 * server addresses. Validate fills in the cmdlet's user, password and server, runs its processing
 * step and reads OperationResult.
 */
namespace ADHelperCmdlet.Tests
{
    using System.Net;
    using System.Reflection;
    using Xunit;

    // Needs the slapd that tests/slapd/start-slapd.sh starts (run-tests.sh does).
    public class ADPasswordValidatorTests
    {
        private static bool Validate(string password)
        {
            // NetworkCredential turns the plain test string into the SecureString that the
            // Password property takes.
            var cmdlet = new ADPasswordValidator
            {
                UserName = "cn=alice,dc=example,dc=org",
                Password = new NetworkCredential(string.Empty, password).SecurePassword,
                LDAPServerAddress = "127.0.0.1:3890",
            };
            cmdlet.RunProcessRecord();
            return cmdlet.OperationResult;
        }

        [Fact]
        public void ServerAcceptsTheRightPasswordOnly()
        {
            Assert.True(Validate("alice-secret"));
            Assert.False(Validate("wrong"));
        }

        [Fact]
        public void CheckModifyServerAddressNormalisesTheAddress()
        {
            var cmdlet = new ADPasswordValidator();
            // UseTLS is a non-public instance field, so the test can read it only through
            // reflection after each call.
            var useTls = typeof(ADPasswordValidator).GetField("UseTLS", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("LDAP://dc1", cmdlet.CheckModifyServerAddress("dc1"));
            Assert.False((bool)useTls.GetValue(cmdlet));
            // An ldaps address, trimmed and in any letter case, is expected to become LDAP with
            // port 636 and to switch TLS on.
            Assert.Equal("LDAP://dc1:636", cmdlet.CheckModifyServerAddress(" ldaps://dc1 "));
            Assert.True((bool)useTls.GetValue(cmdlet));
            Assert.Equal("LDAP://dc1:3269", cmdlet.CheckModifyServerAddress("LDAPS://dc1:3269"));
            Assert.Equal("LDAP://dc1:389", cmdlet.CheckModifyServerAddress("ldap://dc1:389"));
            Assert.Equal("  ", cmdlet.CheckModifyServerAddress("  "));
        }
    }
}
