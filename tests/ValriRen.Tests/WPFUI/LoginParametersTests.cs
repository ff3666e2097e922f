/*
 * Tests UILoginParameters: when a login is valid, and how the server version and the allow flags
 * decide authority.
 */
using ValriRen.WPF.UI;
using Xunit;

namespace ValriRen.Tests.WPFUI
{
    public class LoginParametersTests
    {
        [Fact]
        public void IsValidNeedsAnAddressOrSerialPlusUserAndPassword()
        {
            UILoginParameters login = new UILoginParameters();
            login.ConnectionInfo.Username = "user";
            login.ConnectionInfo.Password = "pass";
            // A username and password alone are not enough; adding a serial number makes the login
            // valid, and then an empty password makes it invalid again.
            Assert.False(login.IsValid());
            login.ConnectionInfo.SerialNumber = "SG1234";
            Assert.True(login.IsValid());
            login.ConnectionInfo.Password = string.Empty;
            Assert.False(login.IsValid());
        }

        [Fact]
        public void AuthorityNeedsTheMinimumServerVersionThenFollowsTheAllowFlags()
        {
            UILoginParameters login = new UILoginParameters { AllowSettings = true, AllowPTZ = true, AllowSearch = true, EnhancedServerVersion = 1 };
            // At version 1 every check fails even though all flags are set, and Message says the
            // DVR lacks support.
            Assert.False(login.IsAuthorizedToChangeSettings());
            Assert.False(login.IsAuthorizedToControlPTZ());
            Assert.False(login.IsAuthorizedToSearch());
            Assert.Equal("Not Supported By The DVR", login.Message);

            login.EnhancedServerVersion = 2;
            login.AllowPTZ = false;
            // At version 2 each check follows its own flag, and a failing check writes its reason
            // into Message.
            Assert.True(login.IsAuthorizedToChangeSettings());
            Assert.True(login.IsAuthorizedToSearch());
            Assert.False(login.IsAuthorizedToControlPTZ());
            Assert.Equal("Not Authorized To Operate The PTZ", login.Message);

            login.ResetAuthority();
            // ResetAuthority clears the allow flags, and afterwards ServerPresent reports false.
            Assert.False(login.AllowSettings || login.AllowSearch);
            Assert.False(login.ServerPresent());
        }
    }
}
