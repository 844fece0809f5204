/*
 * A common response base: a return code that starts as the OK marker, and a message that starts
 * empty.
 */
namespace PriceListMobile
{
    public class BaseResponseModel
    {
        public static string RESPONSE_OK = "OK";
        public string sReturnCode { get; set; }
        public string sMessage { get; set; }

        public BaseResponseModel()
        {
            sReturnCode = BaseResponseModel.RESPONSE_OK;
            sMessage = string.Empty;
        }
    }
}
