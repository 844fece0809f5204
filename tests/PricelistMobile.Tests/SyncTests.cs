/*
 * Runs the app on a device runner connected to a server runner through whole user flows: logging
 * in, synchronizing pricelists, cancelling, update checks, settings actions and offline mode. Each
 * test creates its own server and device, and both are disposed when the test's using blocks end.
 * Steps tap controls and wait for expected screen texts, and the text a wait returns is then
 * checked for what must not appear. Some tests edit the server's data files directly and inspect
 * the device's data directory for cache folders and stored files. Private helpers open settings,
 * log off, count cache folders, write a bitmap fixture and read a JPEG's size.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PricelistMobile.Tests
{
    // Synchronize, updates and settings, on the device against the server replacement.
    public class SyncTests
    {
        /// <summary>
        /// Texts of the mode toggle: while online the button offers offline mode, and while offline
        /// it offers online mode.
        /// </summary>
        const string Online = "[2] button: Put application in offline mode", Offline = "[2] button: Put application in online mode";

        [Fact]
        public void SynchronizeShowsEachStepThenOneTilePerPricelist()
        {
            using (var oServer = new ServerRunner(300))
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "button: Syncronize");
                oDevice.Ask("button: Syncronize", "Yes", "Download Pricelist 1/2", "Professional Food 2024  Downloading Navigation", "busy", "progress: 0", "button: Cancel", "screen kept on");
                oDevice.WaitFor("Download Pricelist 2/2", "Professional Laundry 2024  Downloading Documents", "progress: 0.6", "screen kept on");
                oDevice.WaitFor("Pricelist received with success.");
                oDevice.Tap("Ok");
                // After Ok, both tiles must show, and the returned screen text must no longer
                // report the screen kept on, so that state ends with the download.
                Assert.DoesNotContain("screen kept on", oDevice.WaitFor("label: Professional Food 2024", "label: Professional Laundry 2024"));
            }
        }

        [Fact]
        public void CancelStopsTheDownloadAndAUserWithoutPricelistsIsTold()
        {
            using (var oServer = new ServerRunner(300))
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "button: Syncronize");
                oDevice.Ask("button: Syncronize", "Yes", "Downloading Product");
                // After a confirmed Cancel, no pricelist tile may appear and the screen must no
                // longer be kept on.
                Assert.DoesNotMatch("Professional|screen kept on", oDevice.Ask("button: Cancel", "Yes", "[3] button: Syncronize"));

                LogOff(oDevice);
                // These commands fill the login entries; waiting for the entry text ensures the
                // typing has landed before Login is tapped.
                oDevice.Send("type 1 empty");
                oDevice.Send("type 2 empty1");
                oDevice.WaitFor("entry: empty");
                oDevice.Tap("button: Login");
                oDevice.WaitFor("button: Syncronize");
                // A user with no pricelists gets the server's message in an alert, and the page
                // then stays on Synchronize.
                oDevice.Ask("button: Syncronize", "Yes", "alert: Error | No pricelist not found for user: empty");
                oDevice.Tap("Ok");
                oDevice.WaitFor("[3] button: Syncronize");
            }
        }

        [Fact]
        public void UpdateCheckOffersTheNewPricelistAndDownloadUpdateDropsTheRemovedOne()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("anna", "anna1", "button: Syncronize");
                oDevice.Synchronize("label: Professional Food 2024");
                // The JSON fragment must match the users file exactly, or Replace changes nothing
                // and no update would ever be offered.
                File.WriteAllText(oServer.DataFile("users"), File.ReadAllText(oServer.DataFile("users")).Replace("\"IT\",\"aiPricelistId\":[1]", "\"IT\",\"aiPricelistId\":[2]"));
                LogOff(oDevice);
                oDevice.Tap("button: Login");
                oDevice.WaitFor("label: Professional Food 2024");

                Thread.Sleep(15000); // the first check runs 30 s after the page appeared
                oDevice.WaitFor("label: You have some updates", "button: Download Update");
                // The service's answer to a download refused is shown, and the pricelists stay as they were.
                string sUsers = File.ReadAllText(oServer.DataFile("users"));
                // The users file was saved just before because locking changes it; writing the
                // saved text back afterwards unlocks the user for the retry.
                oServer.Lock("anna");
                oDevice.Ask("button: Download Update", "Yes", "alert: Error | User is locked.");
                oDevice.Tap("Ok");
                oDevice.WaitFor("label: Professional Food 2024");
                File.WriteAllText(oServer.DataFile("users"), sUsers);

                Thread.Sleep(15000); // the next check, 30 s after the last one
                oDevice.WaitFor("label: You have some updates", "button: Download Update");
                oDevice.Ask("button: Download Update", "Yes", "Pricelist received with success.");
                oDevice.Tap("Ok");
                // The update must replace Food with Laundry and clear the updates banner.
                Assert.DoesNotMatch("Food|updates", oDevice.WaitFor("label: Professional Laundry 2024"));
            }
        }

        [Fact]
        public void SettingsShowTheVersionAndClearTheDocumentsCacheAndThePricelists()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "button: Syncronize");
                oDevice.Synchronize("label: Professional Laundry 2024");
                string[] asShown = { "label: Version 1.0", Online, "button: Clear pricelists data", "button: Clear documents cache" };
                string[] asLines = Settings(oDevice, asShown).Split('\n');
                // Each expected text must occur on exactly one line, which also catches a control
                // shown twice.
                foreach (string sText in asShown)
                    Assert.Single(asLines, s => s.Contains(sText));

                oDevice.Ask("button: Clear documents cache", "Yes", Online);
                // Clearing the cache must remove both the images and pdfs folders while the page
                // stays online.
                Assert.Equal(0, Folders(oDevice));
                oDevice.Ask("button: Clear pricelists data", "Yes", Online);
                oDevice.Tap("btnBack");
                // With pricelist data cleared, the list page offers only Synchronize and shows no
                // tile.
                Assert.DoesNotContain("Professional", oDevice.WaitFor("== PricelistListPage", "[3] button: Syncronize"));
            }
        }

        [Fact]
        public void NoLeavesAllAsItWasAndOfflineModeStoresScaledImagesAndPdfs()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                foreach (string sName in new[] { "922001", "cooking_BR" })
                    WriteBmp(Path.Combine(oServer.DataDir, "Mirror", "Doc", "Img", sName + ".png"), 1600, 800);
                oDevice.LogIn("mario", "mario1", "button: Syncronize");
                oDevice.Synchronize("label: Professional Laundry 2024");
                Settings(oDevice, Online);
                foreach (string sButton in new[] { "Put application in offline mode", "Clear pricelists data", "Clear documents cache" })
                    oDevice.Ask("button: " + sButton, "No", Online);
                Assert.Equal(2, Folders(oDevice));
                oDevice.Tap("btnBack");
                oDevice.WaitFor("label: Professional Laundry 2024");

                Settings(oDevice, Online);
                oDevice.Ask("button: Put application in offline mode", "Yes", "Application now is in offline mode");
                oDevice.Tap("Ok");
                // In offline mode the cache button is hidden, and switching has removed both
                // folders.
                Assert.DoesNotContain("Clear documents cache", oDevice.WaitFor(Offline, "button: Clear pricelists data"));
                Assert.Equal(0, Folders(oDevice));
                oDevice.Tap("btnBack");
                oDevice.Synchronize("label: Professional Food 2024", "label: Professional Laundry 2024");
                string sFiles = Path.Combine(oDevice.DataDir, "files");
                foreach (string sName in new[] { "922001", "cooking_BR" })
                    Assert.Equal((768, 384), JpegSize(Path.Combine(sFiles, "images", sName + ".png")));
                Assert.True(File.Exists(Path.Combine(sFiles, "pdfs", "922001_MAD.pdf")) && File.Exists(Path.Combine(sFiles, "pdfs", "page1.html")));

                Settings(oDevice, Offline);
                oDevice.Ask("button: Clear pricelists data", "Yes", Offline);
                // Clearing pricelists while offline also removes the stored files.
                Assert.Equal(0, Folders(oDevice));
                oDevice.Ask("button: Put application in online mode", "Yes", "Application now is in online mode");
                oDevice.Tap("Ok");
                oDevice.WaitFor(Online, "button: Clear documents cache");
                oDevice.Tap("btnBack");
                oDevice.WaitFor("== PricelistListPage", "[3] button: Syncronize");
            }
        }

        /// <summary>
        /// Opens settings and returns the screen text of the wait, so callers can inspect it.
        /// </summary>
        static string Settings(DeviceRunner oDevice, params string[] asExpected)
        {
            oDevice.Tap("btnSetting");
            return oDevice.WaitFor(asExpected);
        }

        static void LogOff(DeviceRunner oDevice)
        {
            // Logging off needs the confirmation; waiting for the login page keeps the next step
            // from tapping too early.
            oDevice.Tap("btnLogoff");
            oDevice.WaitFor("Are you sure to logoff?");
            oDevice.Tap("Yes");
            oDevice.WaitFor("== LoginPage", "[3] button: Login");
        }

        static int Folders(DeviceRunner oDevice)
        {
            // Counts how many of the two cache folders exist under the device's files directory,
            // so the result is 0, 1 or 2.
            return new[] { "images", "pdfs" }.Count(s => Directory.Exists(Path.Combine(oDevice.DataDir, "files", s)));
        }

        // A black 32-bit BMP, which the device's bitmap decoder reads whatever the file's name says.
        static void WriteBmp(string sPath, int iWidth, int iHeight)
        {
            // Four bytes per pixel; for 1600x800 this is 5,120,000 bytes.
            int iPixels = iWidth * iHeight * 4;
            using (var oWriter = new BinaryWriter(File.Create(sPath)))
            {
                // Written little-endian, this short gives the "BM" signature bytes.
                oWriter.Write((short)0x4D42);
                // File header: total size, reserved, pixel offset 54; then the 40-byte info
                // header: width, height, 1 plane and 32 bits per pixel packed in one int, no
                // compression, image size, 2835 pixels per metre on each axis, and no palette
                // counts.
                foreach (int i in new[] { 54 + iPixels, 0, 54, 40, iWidth, iHeight, 0x200001, 0, iPixels, 2835, 2835, 0, 0 })
                    oWriter.Write(i);
                // All-zero pixel data makes every pixel black.
                oWriter.Write(new byte[iPixels]);
            }
        }

        // Width and height from the JPEG's start-of-frame segment.
        static (int, int) JpegSize(string sPath)
        {
            byte[] a = File.ReadAllBytes(sPath);
            // Starts past the two-byte start-of-image marker, at the first segment's 0xFF.
            int i = 2;
            // Each segment's big-endian length counts its own two length bytes, so 2 + length
            // reaches the next marker; scanning stops at a baseline or progressive frame.
            while (a[i + 1] != 0xC0 && a[i + 1] != 0xC2)
                i += 2 + (a[i + 2] << 8 | a[i + 3]);
            // The frame holds precision at offset 4, height at 5–6 and width at 7–8, returned as
            // (width, height), such as (768, 384).
            return (a[i + 7] << 8 | a[i + 8], a[i + 5] << 8 | a[i + 6]);
        }
    }
}
