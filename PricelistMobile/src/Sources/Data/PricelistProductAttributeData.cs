using SQLite;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist product attributes
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class PricelistProductAttributeData
    {
       //Id SQLite
		[PrimaryKey, AutoIncrement]
		public int iId { get; set; }
		//m_oInfoNavigation.iId È associato al campo 'PriceListID'
		public int iPriceListId { get; set; }
		//m_oInfoNavigation.sIntCode
		public string sIntCode { get; set; }
		//Brand a cui appartiene il listino
		public int iBrand { get; set; }
		//ProductAttribute ha il campo height
		public float fHeight { get; set; }
		//ProductAttribute ha il campo width
		public float fWidth { get; set; }
		//ProductAttribute ha il campo depth
		public float fDepth { get; set; }
		//ProductAttribute ha il campo voltage
		public string sVoltage { get; set; }
		//ProductAttribute ha il campo phase
		public string sPhases { get; set; }
		//ProductAttribute ha il campo frequency
		public string sFrequency { get; set; }
		//ProductAttribute ha il campo weightNet
		public float fWeightNet { get; set; }
		//ProductAttribute ha il campo weightEurope
		public float fWeightEurope { get; set; }
		//''ProductAttribute ha il campo volumeEurope
		public float fVolumeEurope { get; set; }
		//ProductAttribute ha il campo powerGas
		public float fPowerGas { get; set; }

		//ProductAttribute ha il campo haccp
		public string sHACCP { get; set; }

		//ProductAttribute ha il campo powerElek
		public float fPowerElek { get; set; }

		//ProductAttribute ha il campo energyClass
		public string sEnergyClass { get; set; }

		//ProductAttribute ha il campo energyConsYear
		public float fEnergyConsYear { get; set; }
		//ProductAttribute ha il campo workingConditions
		public string sWorkingConditions { get; set; }
		//ProductAttribute ha il campo netCap
		public float fNetCap { get; set; }

		//ProductAttribute ha il campo powerStdElek
		public float fPowerSTDElek { get; set; }
		
	    /// <summary>
	    /// This parameterless constructor is needed for sqlite-net reads. A new object starts with
	    /// every float at 0 and every string at null, so an attribute that was never set looks the
	    /// same as a real zero measure.
	    /// </summary>
	    public PricelistProductAttributeData()
	    {
            
	    }
    }
}
