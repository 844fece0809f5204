/*
 * Carries the single pricelist id of a request, which stays 0 until it is set.
 */
namespace PricelistMobile.Sources.Services.Model
{
    public class RequestPricelistModel
    {
        public int iPricelistId { get; set; }

        /*{
	        iPricelistId:int
            }
         */
	    public RequestPricelistModel()
	    {
        }
    }
}
