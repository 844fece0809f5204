using SQLite;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist Product Accessory.
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistProductAccessoryData
    {
       //Id SQLite
		[PrimaryKey, AutoIncrement]
		public int iId { get; set; }
		//m_oInfoNavigation.iId È associato al campo 'PriceListID'
		public int iPriceListId { get; set; }
		//m_oInfoNavigation.sIntCode
		public string sIntCode { get; set; }
		//Codice di Riferimento dell'accessorio
		public string sAccessory { get; set; }
		//Brand a cui appartiene la listino
		public int iBrand { get; set; }
		//Indica se l'accessorio è obbligatorio
		public bool bOptional { get; set; }
		//Quantità di accessori disponibili
		public int iQty { get; set; }
		//Prezzo
		public float fPrice { get; set; }
		//Descrizione dell'accessorio
		public string sAccessoryDescription { get; set; }
		//m_oInfoNavigation.sDescription
		public string sDescription { get; set; }
		//Path del file PRI
		public string sPriFilePath { get; set; }

		/// <summary>
		/// This constructor is required by sqlite-net. fPrice is a float and keeps about seven
		/// significant digits, so 123456.78 is held as 123456.78125.
		/// </summary>
		public PricelistProductAccessoryData()
		{
            
		}
    }
}
