using SQLite;
using PricelistMobile.Sources.Services.Model;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist Data
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistData
    {
        //Id SQLite
        [PrimaryKey, AutoIncrement]
        public int iId { get; set; }

        //Id del listino
        public int iPricelistId { get; set; }
        //Marchio associato al listino
        public int iBrand { get; set; }
        //Codice di lingua associato al listino
        public string sLanguageCode { get; set; }
        //Descrizione del lsitino
        public string sDescription { get; set; }
        //Codice della country associata al listino
        public string sCountryCode { get; set; }
        //Anno associato al listino
        public int iYear { get; set; }
        //Tipo di listino
        public int iType { get; set; }
        //Valuta associata alla country
        public string sCurSymbol { get; set; }

        /// <summary>
        /// sqlite-net stores these as 0/1 integers, and a new object starts with both set to false.
        /// </summary>
        public bool bViewPNCLaundry { get; set; }
        public bool bViewPowerLaundry { get; set; }

        public string sLevelStandardPower { get; set; }

	    /// <summary>
	    /// This parameterless constructor is required for sqlite-net to build objects from rows.
	    /// Renaming the class changes the table name and loses the stored pricelists.
	    /// </summary>
	    public PricelistData()
	    {

	    }
    }
}
