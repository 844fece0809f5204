/*
 * Each test starts a server replacement and a device with a fresh data folder pointed at it,
 * drives the device through DeviceRunner and waits for the screens it prints. Between steps a test
 * locks a user in the server's data, stops the server, or restarts or backgrounds the app, to see
 * what the device keeps in its data folder. The assembly attribute gives xUnit at most two threads
 * for tests run in parallel, and each test here holds two processes.
 */
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 2)]

namespace PricelistMobile.Tests
{
    // Log in, log off and resume, on the device against the server replacement.
    public class LoginTests
    {
        [Fact]
        public void GoodUserEntersMyPricelistAndIsKeptForTheNextStart()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "== PricelistListPage", "label: My Pricelist", "button: Syncronize");
                // The login shows up in the server's console output, which ServerRunner gathers
                // line by line.
                Assert.Contains("WriteLog user=mario key=LOGIN", oServer.Output);

                oDevice.Restart();
                // Restart keeps the data folder, so the page comes back with the saved user and a
                // masked password: six asterisks for the six characters of "mario1".
                oDevice.WaitFor("== LoginPage", "entry: mario", "entry: ******");
            }
        }

        [Fact]
        public void UserLanguageTranslatesTheApp()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("anna", "anna1", "label: My Pricelist");
                oDevice.Synchronize("label: Professional Food 2024");

                oDevice.Restart();
                // The first login waited for the English "My Pricelist"; the Italian title is
                // expected after the synchronization, a restart and a second login.
                oDevice.LogIn("anna", "anna1", "== PricelistListPage", "label: I miei listini");
            }
        }

        [Fact]
        public void WrongPasswordAndEmptyFieldsAreRefused()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "wrong", "alert: Error | Wrong password.");
                oDevice.Tap("Ok");

                // A "type" with no text leaves the user name empty while the password still holds
                // "wrong", so only the user is missing.
                oDevice.Send("type 1");
                // Tap reads the last screen waited for, so each change needs a WaitFor before the
                // next Tap.
                oDevice.WaitFor("[3] button: Login");
                oDevice.Tap("button: Login");
                oDevice.WaitFor("alert: Error | User is mandatory");
                oDevice.Tap("Ok");

                oDevice.LogIn("mario", "", "alert: Error | Password is mandatory");
            }
        }

        [Fact]
        public void LockedUserIsRefusedAndItsCredentialsCleared()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "== PricelistListPage");
                // Lock rewrites the server's users file between requests; "back" then returns the
                // device to the login page for a second attempt.
                oServer.Lock("mario");
                oDevice.Send("back");

                oDevice.LogIn("mario", "mario1", "alert: Error | User is Locked.");
                oDevice.Tap("Ok");
                oDevice.WaitFor("[3] button: Login");

                oDevice.Restart();
                // The refusal also removed the saved user, so the login page after a restart no
                // longer shows it.
                Assert.DoesNotContain("entry: mario", oDevice.WaitFor("== LoginPage", "button: Login"));
            }
        }

        [Fact]
        public void ServerUnreachableEntersWithTheSavedCredentialsAndLocalData()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "== PricelistListPage");
                oDevice.Synchronize("label: Professional Laundry 2024");
                // The name typed with capitals is the same user: its pricelists stay.
                oDevice.Send("back");
                oDevice.LogIn("Mario", "mario1", "== PricelistListPage", "label: Professional Food 2024", "label: Professional Laundry 2024");
                // Dispose kills the server process and deletes its data folder, so after the
                // restart the device cannot reach it.
                oServer.Dispose();
                oDevice.Restart();

                oDevice.LogIn("Mario", "mario1", "== PricelistListPage", "label: Professional Food 2024", "label: Professional Laundry 2024");
            }
        }

        [Fact]
        public void LogoffAsksBeforeGoingBackToTheLoginPage()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "== PricelistListPage");
                // Tap finds the numbered line holding "btnLogoff", the logoff image of the list
                // page.
                oDevice.Tap("btnLogoff");
                oDevice.WaitFor("alert: Information | Are you sure to logoff?");
                oDevice.Tap("No");
                oDevice.WaitFor("== PricelistListPage", "[1] image: PricelistMobile.Images.Button.btnLogoff.png");

                oDevice.Tap("btnLogoff");
                oDevice.WaitFor("Are you sure to logoff?");
                oDevice.Tap("Yes");
                oDevice.WaitFor("== LoginPage", "[3] button: Login");
            }
        }

        [Fact]
        public void ResumeLogsTheSavedUserInAgain()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "== PricelistListPage");
                oServer.Lock("mario");
                // "home" puts the app in the background and "open" brings it back, which logs the
                // saved user in again against the server where that user is now locked.
                oDevice.Send("home");
                oDevice.WaitFor("the app is in the background");
                oDevice.Send("open");

                oDevice.WaitFor("alert: Error | User is Locked.");
                oDevice.Tap("Ok");
                oDevice.WaitFor("== LoginPage", "[3] button: Login");
                oDevice.Restart();
                // As after a locked login on the login page, the restart shows no saved user.
                Assert.DoesNotContain("entry: mario", oDevice.WaitFor("== LoginPage", "button: Login"));
            }
        }
    }
}
