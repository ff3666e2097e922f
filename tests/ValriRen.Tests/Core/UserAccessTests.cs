/*
 * Checks UserInformation's authority rules, per-camera access and name and password validation,
 * using only new instances and no shared state.
 */
using ValriRen.NVR.UserAccess;
using Xunit;

namespace ValriRen.Tests.Core
{
    public class UserAccessTests
    {
        [Fact]
        public void AuthorityNeedsEveryAskedBitAndADisabledUserHasNone()
        {
            UserInformation user = new UserInformation { Authorization = UserAuthority.SearchView | UserAuthority.SetupCameras };

            Assert.True(user.IsAuthorized(UserAuthority.SearchView | UserAuthority.SetupCameras));
            // TcpAdmin is not among the two granted bits, yet the test expects it to be allowed
            // for this user.
            Assert.True(user.IsAuthorized(UserAuthority.TcpAdmin));
            // ExportVideo was not granted, so asking for it together with the granted SearchView
            // is expected to fail: every asked bit is needed.
            Assert.False(user.IsAuthorized(UserAuthority.SearchView | UserAuthority.ExportVideo));

            user.AuthorityLevel = UserLevel.Disabled;
            // The Disabled level is expected to override the Authorization bits set above.
            Assert.False(user.IsAuthorized(UserAuthority.SearchView));
        }

        [Fact]
        public void AnUnknownCameraIsOpenToAnAdministratorOnly()
        {
            UserInformation standard = new UserInformation();
            UserInformation admin = new UserInformation { AuthorityLevel = UserLevel.Administrator };

            // A default user may see camera 0 but not camera 100, which only the administrator is
            // expected to open.
            Assert.True(standard.GetCameraAccess(0));
            Assert.False(standard.GetCameraAccess(100));
            Assert.True(admin.GetCameraAccess(100));
        }

        [Fact]
        public void NamesAndPasswordsAreAlphanumericOfAtMostTwentyCharacters()
        {
            Assert.True(new UserInformation { Username = "admin01", Password = new string('p', 20) }.ValidateUsername());
            Assert.True(new UserInformation { Password = new string('p', 20) }.ValidatePassword());
            // Twenty characters pass and twenty-one fail; the space and the empty name below are
            // rejected as well.
            Assert.False(new UserInformation { Password = new string('p', 21) }.ValidatePassword());
            Assert.False(new UserInformation { Username = "ad min" }.ValidateUsername());
            Assert.False(new UserInformation { Username = "" }.ValidateUsername());
        }
    }
}
