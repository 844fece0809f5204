/*
 * Starts a device with no server and checks the first screens of a fresh install: the login page
 * and the storage permission question.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace PricelistMobile.Tests
{
    // MainActivity started on the device.
    public class StartTests
    {
        [Fact]
        public void MainActivityShowsTheLoginPage()
        {
            using (var oDevice = new DeviceRunner())
            {
                string sScreen = oDevice.WaitFor("== LoginPage", "label: User Name:", "label: Password:");

                // Counted at line starts, so there are exactly two entry lines, the user and the
                // password.
                Assert.Equal(2, Regex.Matches(sScreen, @"^entry: ", RegexOptions.Multiline).Count);
                Assert.Contains("button: Login", sScreen);
            }
        }

        [Theory]
        [InlineData("allow", "snackbar: Application is authorized to manage PDF")]
        [InlineData("deny", "snackbar: Application is not authorized to manage PDF")]
        public void StoragePermissionAnswerShowsItsSnackbar(string sAnswer, string sSnackbar)
        {
            using (var oDevice = new DeviceRunner())
            {
                oDevice.WaitFor("permission question: android.permission.WRITE_EXTERNAL_STORAGE");
                oDevice.Tap(sAnswer);

                // After either answer, the screen that shows the snackbar no longer carries the
                // question.
                Assert.DoesNotContain("permission question", oDevice.WaitFor(sSnackbar));
            }
        }
    }
}
