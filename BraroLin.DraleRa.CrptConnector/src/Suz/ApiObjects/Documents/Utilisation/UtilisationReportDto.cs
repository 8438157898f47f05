/*
 * JSON bodies for utilisation reports. The base class carries the fields every product group
 * sends: usage type, usedInProduction as an int, sntins codes and participant id. Each group gets
 * its own subclass, so callers pick the body type per group. Only the milk subclass adds fields;
 * beer, water and wheelchairs serialise exactly as the base.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents.Utilisation
{
    public class UtilisationReportDtoBeer : UtilisationReportDtoBase
    {
    }
    
    public class UtilisationReportDtoMilk : UtilisationReportDtoBase
    {
        [JsonProperty("capacity")]
        public string Capacity { get; set; }

        [JsonProperty("cisType")]
        public string CisType { get; set; }

        /// <summary>
        /// Dates in the milk body are plain strings, so their format is set by the caller and sent
        /// as given.
        /// </summary>
        [JsonProperty("expDate")]
        public string ExpDate { get; set; }

        [JsonProperty("expDate72")]
        public string ExpDate72 { get; set; }

        [JsonProperty("expirationDate")]
        public string ExpirationDate { get; set; }

        [JsonProperty("productionDate")]
        public string ProductionDate { get; set; }
        
        [JsonProperty("kpp")]
        public string Kpp { get; set; }

        [JsonProperty("fiasId")]
        public string FiasId { get; set; }
    }

    public class UtilisationReportDtoWater : UtilisationReportDtoBase
    {
    }
    public class UtilisationReportDtoWheelchairs : UtilisationReportDtoBase
    {
    }

    public class UtilisationReportDtoBase
    {
        [JsonProperty("usageType")]
        public string UsageType { get; set; }

        [JsonProperty("usedInProduction")]
        public int UsedInProduction { get; set; }

        [JsonProperty("sntins")]
        public string[] Sntins { get; set; }

        [JsonProperty("participantId")]
        public string ParticipantId { get; set; }
    }
}
