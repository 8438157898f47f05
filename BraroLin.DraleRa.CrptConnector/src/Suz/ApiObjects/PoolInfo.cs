/*
 * Internal registrar pool entry nested in BufferInfo.PoolInfos. It holds readiness, quantities,
 * error count and time, a rejection reason and status.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  internal class PoolInfo
  {
    [JsonProperty("isRegistrarReady")]
    public bool IsRegistrarReady { get; set; }

    [JsonProperty("lastRegistrarErrorTimestamp")]
    public long LastRegistrarErrorTimestamp { get; set; }

    /// <summary>
    /// The property and its JSON key are both spelled leftInRgistrar, and the key must match the
    /// incoming JSON exactly for the value to bind.
    /// </summary>
    [JsonProperty("leftInRgistrar")]
    public int LeftInRgistrar { get; set; }

    [JsonProperty("quantity")]
    public int Quantity { get; set; }

    [JsonProperty("registrarErrorCount")]
    public int RegistrarErrorCount { get; set; }

    [JsonProperty("registrarId")]
    public string RegistrarId { get; set; }

    [JsonProperty("rejectionReason")]
    public string RejectionReason { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }
  }
}
