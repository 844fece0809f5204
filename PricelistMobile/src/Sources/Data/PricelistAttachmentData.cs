using SQLite;
using PricelistMobile.Sources.Services.Model;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist attachment data.
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistAttachmentData
    {
        //Id SQLite
        [PrimaryKey, AutoIncrement]
        public int iId { get; set; }
        //Id del listino
        public int iPricelistId { get; set; }
        public string sIntCode { get; set; }
        public string sDocType { get; set; }
        public string sDocNumber { get; set; }
        public string sDocEdition { get; set; }
        public string sDescription { get; set; }
        public int iIdFile { get; set; }

        public string sFilePath { get; set; }
        //Percorso dell'immmagine di preview
        public string sFilePreviewPath { get; set; }

	    /// <summary>
	    /// sqlite-net needs this parameterless constructor to build rows when reading. It also
	    /// names the table after the class, so renaming it leaves the stored attachments behind.
	    /// </summary>
	    public PricelistAttachmentData()
	    {
            
	    }
    }
}
