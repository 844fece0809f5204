/*
 * Chooses a list cell per item: the product cell when the item carries product data, otherwise the
 * navigation note cell.
 */
using PricelistMobile.Sources.Model;
using Xamarin.Forms;

namespace PricelistMobile.Sources.UserInterface
{
	public class ProductListDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are created once in the constructor and shared by every item the list
        /// asks about.
        /// </summary>
        DataTemplate oDataTemplateProductCell;
        DataTemplate oDataTemplateNavigationNoteCell;

        public ProductListDataTemplateSelector()
        {
            oDataTemplateProductCell = new DataTemplate(typeof(UIProductCell));
            oDataTemplateNavigationNoteCell = new DataTemplate(typeof(UINavigationNoteCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // This is a direct cast, so an item of another type throws InvalidCastException, and a
            // null item throws when its field is read on the next line.
            PricelistProductListModel oPricelistProductListModel = (PricelistProductListModel)item;
            if (oPricelistProductListModel.oPricelistProductData != null)
            {
                return oDataTemplateProductCell;
            }
            else
            {
                return oDataTemplateNavigationNoteCell;
            }
        }
	}
}
