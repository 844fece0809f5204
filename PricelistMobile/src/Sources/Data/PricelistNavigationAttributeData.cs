using SQLite;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist navigation atribute
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistNavigationAttributeData
    {
       // Identificativo del listino
		public int iPricelistId { get; set; }
		// Codice del nodo (ID)
		public int iNavigationCode { get; set; }
		// Testo da stampare prima del prodotto
		public string sBeforeText { get; set; }
		// Testo da stampare dopo il prodotto
		public string sAfterText { get; set; }
		// PDF da stampare prima del prodotto
		public string sBeforeSpecialPageFileName { get; set; }
		// PDF da stampare dopo il prodotto
		public string sAfterScecialPageFileName { get; set; }
		// Indica se stampare la classe energetica
		public bool bPrintEnergeticClass { get; set; }
		//Indica se fare un salto pagina prima
		public bool bNewPageBefore { get; set; }
		//Testo del titolo se report a pagina singola
		public string sTitleText { get; set; }

	    /// <summary>
	    /// sqlite-net builds objects through this parameterless constructor. An attribute row is
	    /// tied to its node only through iPricelistId together with iNavigationCode.
	    /// </summary>
	    public PricelistNavigationAttributeData()
	    {
            
	    }
    }
}
