/*
 * Carries a translation request made up of brand, language code, user name and request type.
 */
namespace PricelistMobile.Sources.Services.Model
{
    public class RequestTranslationModel
    {
        /*{ iBrand:int,
            sLanguageCode:”it-IT”,
            sUserName:string,
            iType:1 }
            */
        public int iBrand { get; set; }
        public string slanguageCode { get; set; }
        public string sUserName { get; set; }
        public int iType { get; set; }
        //iType 1 : PDF, 2 : Translation Application
	    public RequestTranslationModel()
        {
            // New requests default to the PDF kind, so a caller must set iType to 2 for
            // application texts.
            iType = 1; 
	    }
    }
}
