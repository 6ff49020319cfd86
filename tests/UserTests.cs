using System.Data;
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
            Assert.Equal(CYBEZA.Security.Hash.SHA1("oldpass"), row["PASSWORDHASH"]);
            Assert.True(User.Logon("legacy", "oldpass").IsAuthenticated);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Assert.False(User.Logon("admin", "wrong").IsAuthenticated);
            Assert.False(User.Logon("legacy", "wrong").IsAuthenticated);
        }

        [Fact]
        public void DomainUserLogsOn()
        {
            Assert.Equal("admin", User.Logon("corp\\admin").Name);
            Assert.False(User.Logon("corp\\nobody").IsAuthenticated);
        }
    }
}
