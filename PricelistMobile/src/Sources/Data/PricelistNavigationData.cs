/*
 * Maps one SQLite row for a pricelist navigation entry: the pricelist and navigation codes, brand,
 * up to four level strings, an order value, a node type and language, country and description
 * texts.
 */
using SQLite;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist navigation.
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistNavigationData
    {
        /// <summary>
        /// SQLite assigns iId on insert because of AutoIncrement, so a new object keeps 0 until it
        /// is stored.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int iId { get; set; }

        public int iPriceListId { get; set; }
        public int iNavigationCode { get; set; }
        public int iBrand { get; set; }
        public string sLevel1 { get; set; }
        public string sLevel2 { get; set; }
        public string sLevel3 { get; set; }
        public string sLevel4 { get; set; }
        public int iNavigationOrder { get; set; }
        // nodeType 1: listino, 2: livello gerarchia, 2: modello 
        public int iNodeType { get; set; }
        public string sNavigationDescription { get; set; }
        public string sLanguageCode { get; set; }
        public string sDescription { get; set; }
        public string sCountryCode { get; set; }

	    public PricelistNavigationData()
	    {
            
	    }
    }
}
