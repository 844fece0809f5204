/*
 * Carries the parameters of a pricelist-list request: the user name, brand, type, two boolean
 * flags and an array of pricelist ids.
 */
namespace PricelistMobile.Sources.Services.Model
{
    public class RequestPricelistListModel
    {
        /*{
	        sUserName:string
            iBrand:int
            iType:int
            bBeverage:bool
            bTherma:bool
            asPricelistId:array
            }
         */
        public string sUserName { get; set; }
        public int iBrand { get; set; }
        public int iType { get; set; }
        public bool bBeverage { get; set; }
        public bool bTherma { get; set; }
        /// <summary>
        /// Ids are held as strings here, and the array stays null unless a caller assigns it.
        /// </summary>
        public string[] asPricelistId { get; set; }

	    public RequestPricelistListModel()
	    {
            
	    }
    }
}
