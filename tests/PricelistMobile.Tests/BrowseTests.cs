/*
 * Each test starts a ServerRunner and a DeviceRunner aimed at its Address. Open logs in,
 * synchronizes one pricelist and opens it. The test then taps screen elements by their text and
 * waits for a screen that holds every expected line. Screens are read as text, with lines such as
 * "== PageName", "row: …", "label: …" and "[n] image: …"; an element with a bracketed index can be
 * tapped with "tap n". The nested using blocks dispose the device before the server. Some tests
 * rewrite the server's data files or mirror first, to check what the app shows.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace PricelistMobile.Tests
{
    // Open a pricelist, product page, search, view a document, mail documents, on the device after a synchronize.
    public class BrowseTests
    {
        /// <summary>
        /// Logs in as mario and synchronizes the named pricelist from the pricelist list. It then
        /// taps the pricelist and waits for the navigation panel, whose "beside the panel" element
        /// is there. Every test that calls this therefore starts at the pricelist's top level.
        /// </summary>
        static DeviceRunner Open(ServerRunner oServer, string sPricelist, params string[] asOptions)
        {
            var oDevice = new DeviceRunner(oServer.Address, asOptions);
            oDevice.LogIn("mario", "mario1", "== PricelistListPage");
            oDevice.Synchronize(sPricelist);
            oDevice.Tap(sPricelist);
            oDevice.WaitFor("== PricelistNavigationPanelPage", "beside the panel");
            return oDevice;
        }

        // Taps the row or button with the text and waits for the screen with every expected text.
        static string Step(DeviceRunner oDevice, string sTap, params string[] asExpected)
        {
            oDevice.Tap(sTap);
            // The screen that WaitFor returns is passed back, so a test can also assert on texts
            // it did not wait for, including texts that must be absent.
            return oDevice.WaitFor(asExpected);
        }

        [Fact]
        public void OpeningAPricelistWalksItsLevelsAndLeavesMyPricelistAnswering()
        {
            using (var oServer = new ServerRunner())
            {
                // The laundry's node W5 and its products get the code of the food's Ovens, which have no products of their own.
                foreach (string sName in new[] { "navigation", "products" })
                    File.WriteAllText(oServer.DataFile(sName), File.ReadAllText(oServer.DataFile(sName)).Replace(":202,", ":101,"));
                using (var oDevice = Open(oServer, "Professional Food 2024"))
                {
                    Step(oDevice, "row: Cooking", "row: Ovens", "row: Ranges");
                    Step(oDevice, "beside the panel", "== PricelistProductListPage", "label: Modular cooking for professional kitchens\\nGas and electric models",
                        "web: file://" + Path.Combine(oDevice.DataDir, "files", "pdfs", "page1.html"), "label: All prices exclude VAT.");
                    Step(oDevice, "btnMenu", "== PricelistNavigationPanelPage", "row: Ovens");
                    Step(oDevice, "row: Ovens", "row: Combi ovens", "row: Convection ovens");
                    string sList = Step(oDevice, "row: Combi ovens", "== PricelistProductListPage", "row: Code: 922001");
                    // "." does not match a line break, so each listed line must follow the
                    // previous one directly. The order is: the header row, 922001 with a streamed
                    // image, 922004 with an empty image source, then the delivery row.
                    Assert.Matches(@"row: Combi ovens 6 and 10 GN 1/1\n.*row: Code: 922001 \| Model: COMB061E.*\n  image: stream\n.*row: Code: 922004.*\n  image: \n.*row: Delivery in 4 weeks\.", sList);

                    // btnMenu returns to the panel at the level last opened. btnBack goes up one
                    // level, and btnHome goes to the top level. btnBack at the top leaves for the
                    // pricelist list, whose settings button must still open its page.
                    Step(oDevice, "btnMenu", "== PricelistNavigationPanelPage", "row: Combi ovens");
                    Step(oDevice, "btnBack", "row: Ovens", "row: Ranges");
                    Step(oDevice, "btnHome", "row: Cooking", "row: Accessories");
                    Step(oDevice, "btnBack", "== PricelistListPage");
                    Step(oDevice, "btnSetting", "== PricelistSettingsPage");
                }
            }
        }

        [Fact]
        public void ProductPageShowsTheProductItsAccessoriesAndDocumentsOnATablet()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = Open(oServer, "Professional Food 2024", "--tablet"))
            {
                Step(oDevice, "row: Cooking", "row: Ovens");
                Step(oDevice, "row: Ovens", "row: Combi ovens");
                // The detail holds the attributes of the last node only.
                string sPage = Step(oDevice, "beside the panel", "== PricelistProductListPage", "label: Combi and convection ovens\\nwith steam");
                // The Cooking level's label must not be carried into the detail opened from the
                // Ovens level.
                Assert.DoesNotContain("Modular cooking", sPage);
                Step(oDevice, "btnMenu", "row: Combi ovens");
                Step(oDevice, "row: Combi ovens", "== PricelistProductListPage", "row: 922001");
                sPage = Step(oDevice, "row: 922001", "== PricelistProductPage", "row: Leaflet");
                // The expected lines include the price with currency and thousands separator, and
                // dimensions followed by weight and volume. They also include accessory 922010
                // with its quantity. 922011 must stay hidden until btnOpen is tapped.
                foreach (string sText in new[] { "label: 922001", "label: COMB061E", "label: Combi oven 6 GN 1/1, electric\\nSteam generator, core probe",
                    "label: € 8,450.00", "label: WxDxH 867x775x808 mm kg 135  m³ 0.84", "label: Connectable", "label: 4.0", "row: 922010 | Pair of grids GN 1/1 | Quantity: 2", "row: Data Sheet" })
                    Assert.Contains(sText, sPage);
                Assert.DoesNotContain("922011", sPage);

                sPage = Step(oDevice, "btnOpen", "row: 922011 | Open base for 6 GN ovens | € 540.00", "row: 922012");
                // The regex takes the index of the element on the line right after the Documents
                // label and taps it. After that tap, the Data Sheet row must be gone while the
                // accessory rows remain.
                oDevice.Send("tap " + Regex.Match(sPage, @"label: Documents\n\[(\d+)\]").Groups[1].Value);
                Assert.DoesNotContain("row: Data Sheet", oDevice.WaitFor("row: 922011", "btnOpen"));
                // An accessory row opens that accessory's own product page. Each btnBack then
                // steps back once: first to 922001, then to the list.
                Step(oDevice, "row: 922011", "label: Product: 922011", "label: BASE06");
                Step(oDevice, "btnBack", "label: Product: 922001");
                Step(oDevice, "btnBack", "== PricelistProductListPage", "row: 922004");

                // A price of 0 is shown without the currency.
                sPage = Step(oDevice, "row: 922004", "label: Product: 922004", "label: COMB101G");
                Assert.DoesNotContain("€", sPage);
            }
        }

        [Fact]
        public void SearchListsTheMatchingProductsAndOpensTheirPagesWithThePncForLaundry()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = Open(oServer, "Professional Laundry 2024"))
            {
                // Types W5 into element 3 and waits until the entry shows it, so the search does
                // not run on an empty entry.
                oDevice.Send("type 3 W5");
                oDevice.WaitFor("entry: W5");
                string sResult = Step(oDevice, "btnSearch", "== PricelistSearchResultPage", "label: Search Result: W5", "Model: BF-W5");
                Assert.Contains("row: Code: 9867301010 | Model: W5105H", sResult);
                Assert.Contains("row: Code: 9867301020 | Model: W575H", sResult);
                // Only products matching W5 are listed, so the T5130 model must be absent.
                Assert.DoesNotContain("T5130", sResult);

                // On this laundry pricelist the result row shows code 9867301010. The product page
                // title reads L10101 and the price is in pounds.
                sResult = Step(oDevice, "Code: 9867301010", "label: Product: L10101", "label: £ 6,980.00");
                Assert.Contains("label: 9867301010", sResult);
                Step(oDevice, "btnBack", "== PricelistSearchResultPage");
                // Two steps back reach the panel again, and the search entry still holds W5.
                Step(oDevice, "btnBack", "== PricelistNavigationPanelPage", "row: Washers", "entry: W5");
            }
        }

        [Fact]
        public void SearchWithoutTextOrWithoutMatchTellsTheUser()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = Open(oServer, "Professional Food 2024"))
            {
                // An empty entry gives an alert instead of a result page.
                Step(oDevice, "btnSearch", "alert: Error | Please write somwthins to find.");
                // After Ok the panel must be back, with the search image as element 4.
                Step(oDevice, "Ok", "== PricelistNavigationPanelPage", "[4] image: PricelistMobile.Images.Button.btnSearch.png");
                oDevice.Send("type 3 zzz");
                oDevice.WaitFor("entry: zzz");
                Step(oDevice, "btnSearch", "== PricelistSearchResultPage", "alert: Error | No Product found");
                // With no match the result page still opens behind the alert. Its back image is
                // element 1.
                Step(oDevice, "Ok", "[1] image: PricelistMobile.Images.Button.btnBack.png");
                Step(oDevice, "btnBack", "== PricelistNavigationPanelPage", "row: Cooking");
            }
        }

        [Fact]
        public void ViewingADocumentDownloadsItOnceAndShowsIt()
        {
            using (var oServer = new ServerRunner(300))
            using (var oDevice = Open(oServer, "Professional Food 2024"))
            {
                string sFile = Path.Combine(oDevice.DataDir, "files", "pdfs", "922001_MAD.pdf");
                Step(oDevice, "row: Cooking", "row: Ovens");
                Step(oDevice, "row: Ovens", "row: Combi ovens");
                Step(oDevice, "row: Combi ovens", "== PricelistProductListPage", "row: Code: 922001");
                Step(oDevice, "row: Code: 922001", "== PricelistProductPage", "row: Data Sheet");
                oDevice.Tap("row: Data Sheet");
                // The page is caught while it still shows the downloading label, before the local
                // file is shown.
                oDevice.WaitFor("== WebViewPage", "label: View Document", "label: Downloading Document...");
                oDevice.WaitFor("web: file://" + sFile);
                // The downloaded copy must match the mirror's file byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(oServer.DataDir, "Mirror", "Doc", "Pdf", "922001_MAD.pdf")), File.ReadAllBytes(sFile));

                // Once downloaded it is opened from the pdfs folder, even when the mirror no longer has it.
                File.Delete(Path.Combine(oServer.DataDir, "Mirror", "Doc", "Pdf", "922001_MAD.pdf"));
                Step(oDevice, "btnBack", "== PricelistProductPage", "row: Data Sheet");
                // The second open must show the same local file with nothing left on the server to
                // download.
                Step(oDevice, "row: Data Sheet", "== WebViewPage", "web: file://" + sFile);
                Step(oDevice, "btnBack", "== PricelistProductPage", "label: Product: 922001");
            }
        }

        // From the panel's level of the ovens, the product page of 922001: each document's add-to-mail button, answered.
        static void AddToMail(DeviceRunner oDevice, params string[] asDocuments)
        {
            Step(oDevice, "row: Combi ovens", "== PricelistProductListPage", "row: Code: 922001");
            Step(oDevice, "row: Code: 922001", "== PricelistProductPage", "row: Leaflet");
            foreach (string sDocument in asDocuments)
            {
                // Each document is added through its row's btnAddMail. The alert is answered, and
                // the wait for "[1] image" confirms the product page is back before the next one.
                TapInRow(oDevice, sDocument, "btnAddMail");
                oDevice.WaitFor("alert: Information | Document added to mail.");
                Step(oDevice, "Ok", "== PricelistProductPage", "[1] image");
            }
        }

        // Taps the image of the row that holds the text and whose source holds the button's name.
        static void TapInRow(DeviceRunner oDevice, string sRow, string sButton)
        {
            // The lazy group walks the indented lines under the matching row and stops at the
            // first image line whose source contains the button name; that line's index is tapped.
            // With no such line the group is empty, and "tap " is sent without an index.
            oDevice.Send("tap " + Regex.Match(oDevice.Screen, "row: " + sRow + @"\n(?:  .*\n)*?  \[(\d+)\] image: .*" + sButton).Groups[1].Value);
        }

        // The attachment's delete button, "Are you sure?" answered.
        static string Delete(DeviceRunner oDevice, string sAttachment, string sAnswer, params string[] asExpected)
        {
            TapInRow(oDevice, sAttachment, "btnDelete");
            // The screen returned after the answer lets callers check which rows remain.
            return oDevice.Answer(sAnswer, asExpected);
        }

        // The list is kept for the next start; Android 8 and newer mail through Essentials, 7 and older through the
        // BRAVERO mail classes (several files as a list of content URIs of copies in the external storage).
        [Theory]
        [InlineData("10")]
        [InlineData("7")]
        public void DocumentsAddedToTheMailAreKeptAndSentThroughTheMailApp(string sAndroid)
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = Open(oServer, "Professional Food 2024", "--android", sAndroid))
            {
                Step(oDevice, "row: Cooking", "row: Ovens");
                Step(oDevice, "row: Ovens", "row: Combi ovens");
                AddToMail(oDevice, "Data Sheet", "Brochure");
                // After a restart and a new login, the pricelist is still listed and the mail list
                // must still hold both documents.
                oDevice.Restart();
                oDevice.LogIn("mario", "mario1", "== PricelistListPage", "Professional Food 2024");
                Step(oDevice, "Professional Food 2024", "== PricelistNavigationPanelPage", "row: Cooking");
                string sList = Step(oDevice, "button: Send Mail", "== PricelistAttachmentList", "row: Data Sheet", "row: Brochure");
                // Data Sheet's row image is a bundled resource, while Brochure's row image comes
                // from a stream.
                Assert.Contains("row: Data Sheet\n  image: PricelistMobile.Images.data_sheet.png\n", sList);
                Assert.Contains("row: Brochure\n  image: stream\n", sList);

                // Sending returns to the panel with both files attached, shown with their sizes,
                // and "mail to: " followed by the address.
                string sPage = Step(oDevice, "button: Send Mail", "== PricelistNavigationPanelPage", "mail to: ",
                    "mail attachment: 922001_MAD.pdf (608 bytes)", "mail attachment: cooking_BR.pdf (591 bytes)");
                // After sending, the Send Mail button is gone, which shows the list was emptied.
                Assert.DoesNotContain("button: Send Mail", sPage);
                // The brochure copy is found in the device's sdcard folder only on Android 7.
                Assert.Equal(sAndroid == "7", File.Exists(Path.Combine(oDevice.DataDir, "sdcard", "cooking_BR.pdf")));
            }
        }

        // On Android 7: delete asks first; one file goes as a single content URI; deleting the last closes the list.
        [Fact]
        public void DeletingAnAttachmentAsksAndTheLastOneClosesTheList()
        {
            using (var oServer = new ServerRunner())
            using (var oDevice = Open(oServer, "Professional Food 2024", "--android", "7"))
            {
                Step(oDevice, "row: Cooking", "row: Ovens");
                Step(oDevice, "row: Ovens", "row: Combi ovens");
                AddToMail(oDevice, "Data Sheet", "Brochure");
                Step(oDevice, "btnBack", "== PricelistProductListPage");
                Step(oDevice, "btnMenu", "== PricelistNavigationPanelPage", "button: Send Mail");
                Step(oDevice, "button: Send Mail", "== PricelistAttachmentList", "row: Brochure");
                // Answering No keeps both rows. Answering Yes removes Brochure and leaves Data
                // Sheet with the Send Mail button.
                Delete(oDevice, "Brochure", "No", "== PricelistAttachmentList", "row: Data Sheet", "row: Brochure");
                Assert.DoesNotContain("Brochure", Delete(oDevice, "Brochure", "Yes", "== PricelistAttachmentList", "row: Data Sheet", "button: Send Mail"));
                string sPage = Step(oDevice, "button: Send Mail", "== PricelistNavigationPanelPage", "mail attachment: 922001_MAD.pdf (608 bytes)");
                Assert.DoesNotContain("Brochure", sPage);

                // The row selected last does not answer a second tap: up a level and down again.
                Step(oDevice, "btnBack", "row: Ovens");
                Step(oDevice, "row: Ovens", "row: Combi ovens");
                AddToMail(oDevice, "Leaflet");
                Step(oDevice, "btnBack", "== PricelistProductListPage");
                Step(oDevice, "btnMenu", "== PricelistNavigationPanelPage", "button: Send Mail");
                Step(oDevice, "button: Send Mail", "== PricelistAttachmentList", "row: Leaflet");
                // Deleting the only attachment closes the list and goes straight back to the
                // panel, with no Send Mail button.
                Assert.DoesNotContain("Send Mail", Delete(oDevice, "Leaflet", "Yes", "== PricelistNavigationPanelPage", "row: Combi ovens"));
            }
        }
    }
}
