/*
 * Holds one per-gtin buffer entry of an order, as read from JSON, plus a computed text form of its
 * expiry time.
 */
using Newtonsoft.Json;
using System;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class BufferInfo
  {
    [JsonProperty("availableCodes")]
    public int AvailableCodes { get; set; }

    [JsonProperty("bufferStatus")]
    public string BufferStatus { get; set; }

    [JsonProperty("gtin")]
    public string Gtin { get; set; }

    [JsonProperty("leftInBuffer")]
    public string LeftInBuffer { get; set; }

    /// <summary>
    /// Although the property is internal, Newtonsoft still reads and writes it, because the
    /// JsonProperty attribute marks it explicitly.
    /// </summary>
    [JsonProperty("poolInfos")]
    internal PoolInfo[] PoolInfos { get; set; }

    [JsonProperty("totalCodes")]
    public int TotalCodes { get; set; }

    [JsonProperty("totalPassed")]
    public int TotalPassed { get; set; }

    [JsonProperty("unavailableCodes")]
    public int UnavailableCodes { get; set; }

    [JsonProperty("expiredDate")]
    public long ExpiredDate { get; set; }


    /// <summary>
    /// Treats ExpiredDate as milliseconds since the Unix epoch in UTC, converts the result to local
    /// time, then formats it. For example, 86400000 is 1970-01-02 00:00 UTC before the local
    /// conversion. The setter is empty, so any assigned value is dropped and the text is always
    /// derived from ExpiredDate.
    /// </summary>
    public string ExpiredDateString
    {
      get
      {
        var origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var res = origin.AddMilliseconds(ExpiredDate).ToLocalTime();

        return res.ToString("yyyy-MM-dd HH:mm ");
      }
      set { }
    }
  }
}
