/*
 * Carries the user name and password of a login request, with the same fields as the shape written
 * below.
 */
namespace PricelistMobile.Sources.Services.Model
{
    public class LoginModel
    {
        /*{
	        sUserName:string
            sPassword:string
            }
         */
        public string sUserName { get; set; }
        public string sPassword { get; set; }

	    public LoginModel()
	    {
            
	    }
    }
}
