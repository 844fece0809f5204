/*
 * Builds the master-detail shell for one pricelist. The navigation panel is the master, and the
 * product list, inside a NavigationPage with its bar hidden, is the detail. The pricelist, this
 * page and the detail page are published through Servant.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using PricelistMobile.Sources.Data;

namespace PricelistMobile.Views
{
    public class MainPage : MasterDetailPage
    {
        PricelistNavigationPanelPage oPricelistNavigationPanelPage;
        public MainPage(PricelistData _oPricelistData)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Servant.oCurrentPricelistData = _oPricelistData;
            // Splits the ';'-separated levels, so "L1;L2;L3" becomes three entries; when the field
            // is empty, the list in Servant is left as it was.
            if (!String.IsNullOrEmpty(_oPricelistData.sLevelStandardPower))
            {
                Servant.lstLevelForPower = _oPricelistData.sLevelStandardPower.Split(new char[] { ';' }).ToList();
            }

            oPricelistNavigationPanelPage = new PricelistNavigationPanelPage();
            Master = oPricelistNavigationPanelPage;
            PricelistProductListPage _oPricelistProductListPage = new PricelistProductListPage(null);
            this.Detail = new NavigationPage(_oPricelistProductListPage);
            NavigationPage.SetHasNavigationBar(Detail, false);
            Servant.oNavigationPage = this;
            Servant.oDetailPage = _oPricelistProductListPage;


            // On UWP the panel starts closed; on other platforms it is a popover that is open at
            // start.
            if (Device.RuntimePlatform == "UWP")
            {

                this.IsPresented = false;
            }
            else
            {
                this.MasterBehavior = MasterBehavior.Popover;
                this.IsPresented = true;
            }


        }
    }
}
