/*
 * Pairs one stored product row with the text to print before it and the text to print after it.
 */
using PricelistMobile.Sources.Data;

namespace PricelistMobile.Sources.Model
{
    public class PricelistProductListModel
    {
        public PricelistProductData oPricelistProductData { get; set; }
        public string sBeforeText { get; set; }
        public string sAfterText { get; set; }
        
	    public PricelistProductListModel()
	    {
            
	    }
    }
}
