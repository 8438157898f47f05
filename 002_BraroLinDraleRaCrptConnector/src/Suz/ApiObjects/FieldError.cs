namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  using Newtonsoft.Json;

  /// <summary>
  /// One field-level error from an error response, as returned next to the global errors.
  /// </summary>
  public class FieldError
  {
    [JsonProperty("fieldError")]
    public string FieldErrorDescr { get; set; }

    /// <summary>
    /// Declared as int, so a non-numeric fieldName in the JSON fails deserialization.
    /// </summary>
    [JsonProperty("fieldName")]
    public int FieldName { get; set; }

    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }
  }
}
