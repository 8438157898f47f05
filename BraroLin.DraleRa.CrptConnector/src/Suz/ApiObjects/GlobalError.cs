/*
 * Error payload types: ErrorResponse holds a success flag with global and field error arrays, and
 * GlobalError pairs a message with a numeric code.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  internal class ErrorResponse
  {
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("globalErrors")]
    public GlobalError[] GlobalErrors { get; set; }

    [JsonProperty("fieldErrors")]
    public FieldError[] FieldErrors { get; set; }
  }

  public class GlobalError
  {
    [JsonProperty("error")]
    public string Error { get; set; }

    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }

    /// <summary>
    /// Allows creation without arguments, for example during deserialization, alongside the
    /// two-argument constructor.
    /// </summary>
    public GlobalError()
    {
    }

    public GlobalError(string error, int errorCode)
    {
      Error = error;
      ErrorCode = errorCode;
    }
  }
}
