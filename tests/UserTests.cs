/*
 * Calls User.Logon in-process against the database, and the constructor gives each test a fresh
 * request context. The cases cover a stored SHA-1 hash, a legacy password that is rewritten as a
 * SHA-1 hash on first log-on, wrong passwords, and a domain-qualified name that logs on without a
 * password.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net;
using CYBEZA.Data;
using CYBEZA.Web;
using Xunit;

namespace Tests
{
    public class UserTests
    {
        public UserTests()
        {
            Home.NewRequest();
        }

        [Fact]
        public void LogonWithSha1Password()
        {
            User user = User.Logon("admin", "secret");

            Assert.True(user.IsAuthenticated);
            Assert.Equal("Ada Admin", user.FullName);
            Assert.True(user.IsInRole("Admin"));
        }

        [Fact]
        public void LegacyPasswordIsAcceptedAndUpgraded()
        {
            User user = User.Logon("legacy", "oldpass");

            Assert.True(user.IsAuthenticated);
            DataRow row = DataCollection.SelectUser("legacy").Rows[0];
            // After the first log-on, the stored hash equals the SHA1 of the password, and a
            // second log-on still succeeds against the rewritten value.
            Assert.Equal(CYBEZA.Security.Hash.SHA1("oldpass"), row["PASSWORDHASH"]);
            Assert.True(User.Logon("legacy", "oldpass").IsAuthenticated);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Assert.False(User.Logon("admin", "wrong").IsAuthenticated);
            Assert.False(User.Logon("legacy", "wrong").IsAuthenticated);

            // A second group with a default account structure gives the user a second row.
            DbHelper helper = new DbHelper();
            // The extra group row is deleted in finally, so admin's group membership is the same
            // for later tests.
            helper.ExecuteNonQuery("INSERT INTO CIMSUserToUserGroup (UserID, GroupID) VALUES ('admin', 'USERS')", new List<DbParameter>());
            try
            {
                Assert.False(User.Logon("admin", "wrong").IsAuthenticated);
                Assert.True(User.Logon("admin", "secret").IsAuthenticated);
            }
            finally
            {
                helper.ExecuteNonQuery("DELETE FROM CIMSUserToUserGroup WHERE UserID = 'admin' AND GroupID = 'USERS'", new List<DbParameter>());
            }
        }

        [Fact]
        public void DomainUserLogsOn()
        {
            // The corp\ prefix is dropped from the name. A domain user without a matching account
            // is not authenticated.
            Assert.Equal("admin", User.Logon("corp\\admin").Name);
            Assert.False(User.Logon("corp\\nobody").IsAuthenticated);
        }
    }
}
