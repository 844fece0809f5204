using SQLite;
using PricelistMobile.Sources.Services.Model;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist Product Data
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistProductData
    {
        //Id SQLite
        [PrimaryKey, AutoIncrement]
		public int iId { get; set; }
		//m_oInfoNavigation.iId È associato al campo 'PriceListID'
		public int iPriceListId { get; set; }
		//Livello a cui associare il prodotto
		public int iLevel { get; set; }
		//Codice interno del prodotto
		public string sIntCode { get; set; }
		//Marchio associato al listino
		public int iBrand { get; set; }
		//Descrizione dell'intero prodotto
		public string sProductDescription { get; set; }
		//Recuperabile dalla gerarchia
		public int iProductOrder { get; set; }
		//Descrizione del prodotto
		public string sDescription { get; set; }
		//Prezzo associato al prodotto
		public float fPrice { get; set; }
		//Posizione del descrivi prodotto nel sistema ListIni
		public string sPNC { get; set; }
		//Descrizione del prodotto
		public string sShortProductDescription { get; set; }
		//ModelCode del prodotto
		public string sCommModel { get; set; }
		//ModelCode del prodotto, recuperabile da commmodel
		public string sFactModel { get; set; }
		//Path del file PRI
		public string sPriFilePath { get; set; }
		// nodeType 1: listino, 2: livello gerarchia, 2: modello 
		public int iNodeType { get; set; }
		//Valore se stanpare o meno la classe energetica relativa
		public string sLevelStandardPower { get; set; }
		//ProductAttribute ha il campo 'Connectable'
		public bool bConnectable { get; set; }
		//''ProductAttribute ha il campo 'QualifiesForIndustry40'
		public bool bQualifiesForIndustry40 { get; set; }
		//Recupera il valore di riferimento dell'ordinamento dalla tabella di join, in particolare dal campo 'ModelOrder'
		public int iModelOrder { get; set; }

	    /// <summary>
	    /// sqlite-net builds each row through this constructor. fPrice is single precision, so
	    /// 123456.78 is held as 123456.78125. iPriceListId refers to the pricelist id, not to the
	    /// local SQLite iId of PricelistData.
	    /// </summary>
	    public PricelistProductData()
	    {
            
	    }
    }
}
