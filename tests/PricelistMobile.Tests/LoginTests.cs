using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 2)]

namespace PricelistMobile.Tests
{
    // Jobs 2, 11 and 12: log in, log off and resume, on the device against the server replacement.
    public class LoginTests
    {
        [Fact]
        public void GoodUserEntersMyPricelistAndIsKeptForTheNextStart()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = new DeviceRunner(oServer.Address))
            {
                oDevice.LogIn("mario", "mario1", "== PricelistListPage", "label: My Pricelist", "button: Syncronize");
                Assert.Contains("WriteLog user=mario key=LOGIN", oServer.Output);

                oDevice.Restart();
                oDevice.WaitFor("== LoginPage", "entry: mario", "entry: ******");
            }
        }
    }
}
