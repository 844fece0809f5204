using SQLite;
using PricelistMobile.Sources.Services.Model;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Translation Data
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class TranslationData
    {
        //Id transalzione del testo
        public string sTransationId { get; set; }
        //Testo tradotto
        public string sTranslatedText { get; set; }
        //Codice di lingua di appartenenza della traduzione
        public string sLanguageCode { get; set; }

	    /// <summary>
	    /// This constructor is required by sqlite-net. A translated text is picked by sTransationId
	    /// together with sLanguageCode.
	    /// </summary>
	    public TranslationData()
	    {
            
	    }
    }
}
