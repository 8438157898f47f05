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
    /// The name of the field in error, as text.
    /// </summary>
    [JsonProperty("fieldName")]
    public string FieldName { get; set; }

    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }
  }
}
