/*
 * Lays out price-list tiles in a vertical scroll view, as rows of up to a fixed number of
 * UIPricelistItem tiles. InitiliazeView sets up the scroll view, the inner stack and the per-row
 * limit, which SetupForDevice lowers on phones. CreatePricelistRows then fills the rows from the
 * given list. Every tile it creates is kept in lstPricelistsBlock so that Resize can reach each
 * one.
 */
using System.Collections.Generic;
using Xamarin.Forms;

using BRAVERO;
using PricelistMobile.Sources.Data;

namespace PricelistMobile.Sources.UserInterface
{
    public class UIPricelistList : ScrollView
    {
        private StackLayout stlMainContainer;
        private BRAVEROLayout oPage;
        private List<PricelistData> lstPricelists;
        private List<UIPricelistItem> lstPricelistsBlock;
        private int iMaxItemForRow;

        public UIPricelistList()
        {
            // Builds only the empty container; no rows are created because no list is supplied.
            this.InitiliazeView();
        }

        public UIPricelistList(BRAVEROLayout _oPage, List<PricelistData> _lstPricelists)
        {
            oPage = _oPage;
            lstPricelists = _lstPricelists;

            this.InitiliazeView();
            // Must follow InitiliazeView, which creates stlMainContainer and lstPricelistsBlock
            // and sets iMaxItemForRow.
            this.CreatePricelistRows();
        }

        /// <summary>
        /// A new horizontal row is opened on the first item and after every full row. For example,
        /// five items with a limit of three give a row of three and then a row of two. A limit of
        /// zero or less never equals iCount, so all items go in a single row. An empty list adds no
        /// rows.
        /// </summary>
        private void CreatePricelistRows()
        {
            // creo un container per ogni riga di items
            bool bRowStart = true;
            int iCount = 0;
            StackLayout stlRow = null;
            foreach (PricelistData oItem in lstPricelists)
            {
                if (bRowStart)
                {
                    stlRow = new StackLayout();
                    stlRow.Orientation = StackOrientation.Horizontal;
                    stlRow.Spacing = 18;
                    stlMainContainer.Children.Add(stlRow);
                }
                bRowStart = false;

                UIPricelistItem oUIPricelistItem = new UIPricelistItem(oItem);
                lstPricelistsBlock.Add(oUIPricelistItem);
                stlRow.Children.Add(oUIPricelistItem);
                iCount++;

                if (iCount == iMaxItemForRow)
                {
                    bRowStart = true;
                    iCount = 0;
                }
            }
        }

        private void InitiliazeView()
        {
            lstPricelistsBlock = new List<UIPricelistItem>();
            // The height is the screen height minus a device-scaled 20 and a further 10.
            this.HeightRequest = App.dScreenHeight - Servant.CalculateForDevice(20) - 10;
            
            iMaxItemForRow = Servant.PRICELIST_ITEM_NUMBER_FOR_ROW;

            this.Orientation = ScrollOrientation.Vertical;
            this.HorizontalOptions = LayoutOptions.CenterAndExpand;
            this.VerticalOptions = LayoutOptions.CenterAndExpand;
            this.Padding = new Thickness(10, 2, 10, 2);

            this.stlMainContainer = new StackLayout();
            stlMainContainer.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stlMainContainer.VerticalOptions = LayoutOptions.CenterAndExpand;
            stlMainContainer.Spacing = 18;

            if (Servant.DESIGN_MODE)
            {
                this.BackgroundColor = Color.Pink;
                this.stlMainContainer.BackgroundColor = Color.BlueViolet;
            }

            // aggiungo stacklayout alla pagina
            this.Content = stlMainContainer;

            this.LocalizeInterface();
            this.SetupForDevice();
        }

        private void LocalizeInterface()
        {

        }
        private void SetupForDevice()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // Runs after the default limit is read, so phones use their own per-row count.
                iMaxItemForRow = Servant.PRICELIST_ITEM_NUMBER_FOR_ROW_PHONE;
            }
        }

        public void Resize()
        {
            foreach (UIPricelistItem oItem in lstPricelistsBlock)
            {
                oItem.Resize();
            }
        }
    }
}
