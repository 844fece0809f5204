/*
 * Carries one log entry as plain properties: its date, the user, a numeric type, a description and
 * a key string.
 */
using System;

namespace PricelistMobile.Sources.Services.Model
{
    public class LogModel
    {
        // iType 1 : costo di messa in produzione 
	    public DateTime dtDate { get; set; }
        public string sUserName { get; set; }
	    public int iType { get; set; }
        public string sDescription { get; set; }
        public string sKey { get; set; }

	    public LogModel()
	    {
            
	    }
    }
}
