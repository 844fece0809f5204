/*
 * A response model for a user that adds name parts and mail to the inherited return code and
 * message.
 */
namespace PriceListMobile
{
    public class UserModel : BaseResponseModel
    {
        public string sUserName { get; set; }
        public string sFirstName { get; set; }
        public string sLastName { get; set; }
        public string sMail { get; set; }
        public UserModel()
        {
            
        }
    }
}
